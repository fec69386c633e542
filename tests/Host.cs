/*
 * Helpers that play the game host for the tests. Load tears down every root object, resets the
 * config file and starts the plug-in; the spawn, aim, skill and Run helpers then drive a body
 * through the engine loop. Each start sends console output to a fresh writer kept in Log. Load
 * must come first, since SpawnProtogen takes the survivor registered last.
 */
using System;
using System.IO;
using System.Linq;
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using Xunit;

// The tests share the scene, the config file and the plug-in's static state.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ProtogenMod.Tests
{
    // Does the host's part as the example does: loads the plug-in, spawns bodies, aims, runs the loop.
    static class Host
    {
        /// <summary>
        /// Load deletes this file so each test begins from the plug-in's defaults.
        /// </summary>
        public static readonly string ConfigPath = Path.Combine(Environment.CurrentDirectory, "BepInEx", "config", ProtogenPlugin.GUID + ".cfg");
        public static StringWriter Log;

        // Clears the scene and loads the plug-in on a fresh config file, with each (section, key, value) edit
        // made in the file by hand after a first start.
        public static void Load(params (string section, string key, string value)[] edits)
        {
            foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>().Where(g => !g.transform.parent))
            {
                UnityEngine.Object.DestroyImmediate(go);
            }
            if (File.Exists(ConfigPath)) File.Delete(ConfigPath);
            if (edits.Length > 0)
            {
                // The first start writes the file with every option at its default, giving lines
                // for the edits to replace before the second start reads them.
                Start();
                string section = null;
                File.WriteAllLines(ConfigPath, File.ReadAllLines(ConfigPath).Select(line =>
                {
                    // A header such as [2. Arc Discharge] sets the section for the lines after it,
                    // and a line matches an edit by starting with its key and " =", so "Max
                    // Targets = 10" becomes "Max Targets = 2".
                    if (line.StartsWith("[")) section = line.Trim('[', ']');
                    var edit = edits.FirstOrDefault(e => e.section == section && line.StartsWith(e.key + " ="));
                    // With no match FirstOrDefault gives the default tuple, whose key is null, so
                    // the line is kept as it was.
                    return edit.key == null ? line : edit.key + " = " + edit.value;
                }));
            }
            Start();
        }

        static void Start()
        {
            // A new writer per start means that after an edited Load, Log holds only the second
            // start's output.
            Console.SetOut(Log = new StringWriter());
            new GameObject("BepInEx_Manager").AddComponent<ProtogenPlugin>();
        }

        public static CharacterBody SpawnProtogen()
        {
            GameObject go = UnityEngine.Object.Instantiate(ContentAddition.SurvivorDefs.Last().bodyPrefab, Vector3.zero, Quaternion.identity);
            CharacterBody body = go.GetComponent<CharacterBody>();
            // Crits would double damage at random.
            body.baseCrit = 0f;
            return body;
        }

        public static HealthComponent SpawnEnemy(float x, float z, TeamIndex team = TeamIndex.Monster)
        {
            GameObject commando = Addressables.LoadAssetAsync<GameObject>("RoR2/Base/Commando/CommandoBody.prefab").WaitForCompletion();
            GameObject go = UnityEngine.Object.Instantiate(commando, new Vector3(x, 0f, z), Quaternion.identity);
            go.GetComponent<TeamComponent>().teamIndex = team;
            return go.GetComponent<HealthComponent>();
        }

        public static Vector3 Core(HealthComponent h) => h.GetComponentInChildren<HurtBox>().transform.position;

        public static void Aim(CharacterBody body, Vector3 point) => body.inputBank.aimDirection = (point - body.inputBank.aimOrigin).normalized;

        public static bool Use(CharacterBody body, int slot)
        {
            SkillLocator skills = body.GetComponent<SkillLocator>();
            // Slot 0 to 3 picks primary, secondary, utility or special.
            return new[] { skills.primary, skills.secondary, skills.utility, skills.special }[slot].ExecuteIfReady();
        }

        /// <summary>
        /// The step count is rounded up, less a small margin so float error adds no step: with a
        /// 0.02 s step, 1 s gives 49.999 and so 50 steps.
        /// </summary>
        public static void Run(float seconds) => EngineLoop.Run(Mathf.CeilToInt(seconds / Time.fixedDeltaTime - 0.001f));

        public static float Lost(HealthComponent h) => h.fullHealth - h.health;

        public static Transform Bone(GameObject model, string name) => model.GetComponent<Survivor.ProtogenAnimator>().bones.First(b => b.name == name);

        public static GameObject Model(CharacterBody body) => body.GetComponent<ModelLocator>().modelTransform.gameObject;
    }
}
