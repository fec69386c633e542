// Stand-in for the Unity engine: objects, game objects, components, the behaviours' life cycle, Instantiate, Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
#pragma warning disable CS0660, CS0661 // Equals stays reference identity; == also counts a destroyed object as null.
    public class Object
    {
        string objectName = "";
        internal bool engineDestroyed;
        // Destroy was called during a loop step; the object goes at the end of the step.
        internal bool enginePendingDestroy;

        public virtual string name { get => objectName; set => objectName = value; }

        public static implicit operator bool(Object o) => o is object && !o.engineDestroyed;

        public static bool operator ==(Object a, Object b)
        {
            bool x = a, y = b;
            return x && y ? ReferenceEquals(a, b) : x == y;
        }

        public static bool operator !=(Object a, Object b) => !(a == b);

        public override string ToString() => name + " (" + GetType().FullName + ")";

        // Inside EngineLoop.Run the object goes at the end of the current step; outside the loop at once.
        public static void Destroy(Object obj)
        {
            if (!obj) return;
            if (!EngineLoop.running)
            {
                DestroyImmediate(obj);
                return;
            }
            MarkPending(obj);
            EngineLoop.pendingDestroys.Add(obj);
        }

        static void MarkPending(Object obj)
        {
            obj.enginePendingDestroy = true;
            if (obj is GameObject g)
            {
                foreach (Component c in g.components) c.enginePendingDestroy = true;
                foreach (Transform child in g.transform.children) MarkPending(child.gameObject);
            }
        }

        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            switch (obj)
            {
                case GameObject g:
                    g.transform.SetParentRaw(null);
                    g.DestroyTree();
                    break;
                case Transform _:
                    break; // a Transform goes only with its GameObject
                case Component c:
                    c.gameObject.components.Remove(c);
                    c.EngineKill();
                    break;
                default:
                    obj.engineDestroyed = true;
                    break;
            }
        }

        public static void DontDestroyOnLoad(Object target) { } // there are no scene loads

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var found = new List<T>();
            foreach (GameObject g in GameObject.ActiveObjects())
            {
                if (g is T t) found.Add(t);
                found.AddRange(g.components.OfType<T>());
            }
            return found.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object => Clone(original, null, null, default);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => Clone(original, null, position, rotation);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => Clone(original, parent, null, default);

        // A deep copy of the original's hierarchy: fresh components get the serialized fields, and references into the
        // original hierarchy are pointed at the matching clones. Awake runs once the whole clone is built.
        static T Clone<T>(T original, Transform parent, Vector3? position, Quaternion rotation) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source is null)
            {
                // Unity copies a ScriptableObject or other non-scene object through serialization,
                // so its arrays and lists come out as fresh copies. MemberwiseClone here is
                // shallow: every reference-typed field, arrays included, stays shared between the
                // original and the copy.
                var copy = (Object)original.MemberwiseClone();
                copy.name = original.name + "(Clone)";
                return (T)copy;
            }
            var map = new Dictionary<Object, Object>();
            GameObject clone = CloneTree(source, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                if (pair.Key is Component c && !(c is Transform)) CopySerialized(c, pair.Value, map);
            }
            clone.name = source.name + "(Clone)";
            if (parent is object) clone.transform.SetParentRaw(parent);
            if (position.HasValue)
            {
                clone.transform.position = position.Value;
                clone.transform.rotation = rotation;
            }
            clone.AwakeTree();
            return (T)map[original];
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map)
        {
            var g = new GameObject(source.name) { layer = source.layer, activeSelf = source.activeSelf };
            map[source] = g;
            map[source.transform] = g.transform;
            g.transform.localPosition = source.transform.localPosition;
            g.transform.localRotation = source.transform.localRotation;
            g.transform.localScale = source.transform.localScale;
            foreach (Component c in source.components)
            {
                if (c is Transform) continue;
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                g.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.transform.children) CloneTree(child.gameObject, map).transform.SetParentRaw(g.transform);
            return g;
        }

        static readonly Dictionary<Type, FieldInfo[]> serializedFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, bool> holdsReferences = new Dictionary<Type, bool>();

        // Public fields and [SerializeField] ones, as the engine serializes them; readonly and [NonSerialized] are left out.
        static FieldInfo[] SerializedFields(Type type)
        {
            if (serializedFields.TryGetValue(type, out FieldInfo[] fields)) return fields;
            var list = new List<FieldInfo>();
            for (Type t = type; t != typeof(Object); t = t.BaseType)
            {
                list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => !f.IsInitOnly && !f.IsNotSerialized && (f.IsPublic || f.IsDefined(typeof(SerializeField), false))));
            }
            return serializedFields[type] = list.ToArray();
        }

        static void CopySerialized(object source, object target, Dictionary<Object, Object> map)
        {
            foreach (FieldInfo f in SerializedFields(source.GetType())) f.SetValue(target, Remap(f.GetValue(source), map));
        }

        static object Remap(object value, Dictionary<Object, Object> map)
        {
            switch (value)
            {
                case null:
                    return null;
                case Object o:
                    return map.TryGetValue(o, out Object clone) ? clone : o;
                case Array array:
                    var copy = (Array)array.Clone();
                    if (HoldsReferences(array.GetType().GetElementType()))
                    {
                        for (int i = 0; i < copy.Length; i++) copy.SetValue(Remap(copy.GetValue(i), map), i);
                    }
                    return copy;
                case IList list when list.GetType().IsGenericType && list.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var newList = (IList)Activator.CreateInstance(list.GetType());
                    foreach (object item in list) newList.Add(Remap(item, map));
                    return newList;
            }
            Type type = value.GetType();
            if (!type.IsValueType || !HoldsReferences(type)) return value; // other class objects are shared
            foreach (FieldInfo f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                f.SetValue(value, Remap(f.GetValue(value), map)); // value is a boxed copy
            }
            return value;
        }

        // Whether values of the type can hold an engine object that may need remapping.
        static bool HoldsReferences(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return false;
            if (holdsReferences.TryGetValue(t, out bool holds)) return holds;
            if (t.IsArray) holds = HoldsReferences(t.GetElementType());
            else if (t.IsValueType) holds = t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Any(f => HoldsReferences(f.FieldType));
            else holds = true;
            return holdsReferences[t] = holds;
        }
    }

    public sealed class GameObject : Object
    {
        // Every live GameObject, in creation order, for FindObjectsOfType, Physics and the loop.
        internal static readonly List<GameObject> all = new List<GameObject>();
        internal readonly List<Component> components = new List<Component>();

        public GameObject(string name)
        {
            this.name = name;
            transform = new Transform();
            Attach(transform);
            all.Add(this);
        }

        public Transform transform { get; }
        public int layer { get; set; }
        public bool activeSelf { get; internal set; } = true;
        public bool activeInHierarchy => activeSelf && (transform.parent is null || transform.parent.gameObject.activeInHierarchy);

        public void SetActive(bool value)
        {
            activeSelf = value;
            // Unity also sends OnEnable and OnDisable to behaviours whenever the activation
            // changes. This stub has no such callbacks, so turning an object off calls nothing,
            // and turning it on only runs Awake on behaviours that were never awake.
            AwakeTree();
        }

        internal void Attach(Component c)
        {
            c.engineHost = this;
            components.Add(c);
        }

        // Every GameObject active in hierarchy, parents before children; inactive subtrees (prefab holders) are skipped.
        internal static List<GameObject> ActiveObjects()
        {
            var found = new List<GameObject>();
            foreach (GameObject g in all)
            {
                if (g.transform.parent is null) AddActive(g, found);
            }
            return found;
        }

        static void AddActive(GameObject g, List<GameObject> found)
        {
            if (!g.activeSelf) return;
            found.Add(g);
            foreach (Transform child in g.transform.children) AddActive(child.gameObject, found);
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        public Component AddComponent(Type type)
        {
            foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in r.types)
                {
                    if (!needed.IsAbstract && GetComponent(needed) is null) AddComponent(needed);
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            Attach(c);
            if (c is MonoBehaviour b && activeInHierarchy) b.EngineAwake();
            return c;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
        public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
        public T[] GetComponents<T>() => components.OfType<T>().ToArray();

        // Like the engine, without includeInactive only objects active in hierarchy are searched.
        public T GetComponentInChildren<T>(bool includeInactive = false)
        {
            var found = new List<T>();
            Collect(this, found, includeInactive);
            return found.FirstOrDefault();
        }

        static void Collect<T>(GameObject g, List<T> found, bool includeInactive)
        {
            if (!includeInactive && !g.activeInHierarchy) return;
            found.AddRange(g.components.OfType<T>());
            foreach (Transform child in g.transform.children) Collect(child.gameObject, found, includeInactive);
        }

        public T GetComponentInParent<T>(bool includeInactive = false)
        {
            for (Transform t = transform; t is object; t = t.parent)
            {
                if ((includeInactive || t.gameObject.activeInHierarchy) && t.gameObject.GetComponent<T>() is T found) return found;
            }
            return default;
        }

        // Awake on every component not yet awake, once the object is active in hierarchy.
        internal void AwakeTree()
        {
            if (activeInHierarchy) Wake(this);
        }

        static void Wake(GameObject g)
        {
            if (!g.activeSelf) return;
            foreach (Component c in g.components.ToArray())
            {
                if (c is MonoBehaviour b && !b.engineDestroyed) b.EngineAwake();
            }
            foreach (Transform child in g.transform.children.ToArray()) Wake(child.gameObject);
        }

        internal void DestroyTree()
        {
            foreach (Transform child in transform.children.ToArray()) child.gameObject.DestroyTree();
            foreach (Component c in components.ToArray()) c.EngineKill();
            engineDestroyed = true;
            all.Remove(this);
        }
    }

    public class Component : Object
    {
        internal GameObject engineHost;

        public GameObject gameObject => engineHost;
        public Transform transform => engineHost.transform;
        public override string name { get => engineHost.name; set => engineHost.name = value; }

        internal void EngineKill()
        {
            if (this is MonoBehaviour b && b.engineAwoken) b.EngineCall(Callback.OnDestroy);
            engineDestroyed = true;
        }

        public T GetComponent<T>() => engineHost.GetComponent<T>();
        public T[] GetComponents<T>() => engineHost.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => engineHost.GetComponentInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => engineHost.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        /// <summary>
        /// In Unity, enabled is a property, and changing it calls OnEnable or OnDisable. Here it is
        /// a plain field that triggers no callback.
        /// </summary>
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        static readonly string[] callbackNames = Enum.GetNames(typeof(Callback));
        static readonly Dictionary<Type, MethodInfo[]> callbacks = new Dictionary<Type, MethodInfo[]>();
        static readonly Dictionary<Type, int> executionOrders = new Dictionary<Type, int>();

        internal bool engineAwoken, engineStarted;

        internal void EngineAwake()
        {
            if (engineAwoken) return;
            engineAwoken = true;
            EngineCall(Callback.Awake);
        }

        // The engine finds the callbacks by name, public or not, on the class or a base class; an exception is logged
        // and the other behaviours go on.
        internal void EngineCall(Callback callback)
        {
            Type type = GetType();
            if (!callbacks.TryGetValue(type, out MethodInfo[] methods))
            {
                methods = callbackNames.Select(n => Find(type, n)).ToArray();
                callbacks[type] = methods;
            }
            try
            {
                methods[(int)callback]?.Invoke(this, null);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }

        static MethodInfo Find(Type type, string name)
        {
            for (Type t = type; t != typeof(MonoBehaviour); t = t.BaseType)
            {
                MethodInfo m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        internal int EngineExecutionOrder
        {
            get
            {
                Type type = GetType();
                if (!executionOrders.TryGetValue(type, out int order))
                {
                    order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
                    executionOrders[type] = order;
                }
                return order;
            }
        }
    }

    // The engine's animation component; nothing here plays clips (the project poses its own bones).
    public class Animator : Behaviour { }

    public class ScriptableObject : Object
    {
        /// <summary>
        /// Unity calls Awake and OnEnable on a ScriptableObject made this way. This stub only runs
        /// the type's constructor, non-public ones included, and calls no callback.
        /// </summary>
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Activator.CreateInstance(typeof(T), true);
    }

    internal enum Callback { Awake, Start, FixedUpdate, Update, LateUpdate, OnDestroy }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] types;

        public RequireComponent(params Type[] requiredComponents) { types = requiredComponents; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrder : Attribute
    {
        public DefaultExecutionOrder(int order) { this.order = order; }

        public int order { get; }
    }
}
