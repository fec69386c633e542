// Stand-in for the Unity engine: the player loop (stand-in only: EngineLoop.Run), Time and Debug.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float fixedTime { get; internal set; }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        // Every frame is one fixed step.
        public static float deltaTime => fixedDeltaTime;
    }

    // Runs the behaviours in place of the engine's player loop; the host (example, tests) calls it.
    public static class EngineLoop
    {
        internal static bool running;
        internal static readonly List<Object> pendingDestroys = new List<Object>();

        // Each step: time advances by fixedDeltaTime; Start once, then FixedUpdate, Update and LateUpdate, on enabled
        // behaviours active in hierarchy at the start of the step, lower DefaultExecutionOrder first; then the Destroys
        // called during the step are carried out.
        public static void Run(int steps)
        {
            for (int i = 0; i < steps; i++)
            {
                Time.time += Time.fixedDeltaTime;
                Time.fixedTime = Time.time;
                List<MonoBehaviour> behaviours = GameObject.ActiveObjects().SelectMany(g => g.components.OfType<MonoBehaviour>())
                    .OrderBy(b => b.EngineExecutionOrder).ToList();
                running = true;
                try
                {
                    foreach (MonoBehaviour b in behaviours)
                    {
                        if (!Ticks(b) || b.engineStarted) continue;
                        b.engineStarted = true;
                        b.EngineCall(Callback.Start);
                    }
                    foreach (Callback callback in new[] { Callback.FixedUpdate, Callback.Update, Callback.LateUpdate })
                    {
                        foreach (MonoBehaviour b in behaviours)
                        {
                            if (Ticks(b) && b.engineStarted) b.EngineCall(callback);
                        }
                    }
                }
                finally
                {
                    running = false;
                    Object[] doomed = pendingDestroys.ToArray();
                    pendingDestroys.Clear();
                    foreach (Object o in doomed) Object.DestroyImmediate(o);
                }
            }
        }

        static bool Ticks(MonoBehaviour b) => !b.engineDestroyed && !b.enginePendingDestroy && b.enabled && b.gameObject.activeInHierarchy;
    }

    public static class Debug
    {
        public static void LogException(Exception exception) => Console.WriteLine(exception);
    }
}
