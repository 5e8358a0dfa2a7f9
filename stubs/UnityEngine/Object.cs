// Stand-in for the Unity engine: the base Object (name, the destroyed-is-null rule, Destroy, Instantiate,
// Find*), assets made by script (ScriptableObject), the inspector attributes and UnityEvent.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideAndDontSave = 61 }
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        static int nextId = 1;
        readonly int id = nextId++;
        string objectName = "";
        internal bool IsDestroyed;

        public virtual string name { get => objectName; set => objectName = value; }
        public HideFlags hideFlags { get; set; }
        public int GetInstanceID() => id;
        public override string ToString() => name + " (" + GetType().FullName + ")";

        public static implicit operator bool(Object o) => !ReferenceEquals(o, null) && !o.IsDestroyed;
        public static bool operator ==(Object a, Object b)
        {
            // Two distinct destroyed objects compare equal here because both count as null. Unity
            // treats an operand as null only when the reference itself is null, and otherwise
            // compares instance IDs, so there they are unequal.
            bool aNull = ReferenceEquals(a, null) || a.IsDestroyed;
            bool bNull = ReferenceEquals(b, null) || b.IsDestroyed;
            if (aNull || bNull)
            {
                return aNull && bNull;
            }
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) => !(a == b);

        /// <summary>Destroyed at the end of the frame, or after <paramref name="t"/> scaled seconds.</summary>
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (obj) Engine.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (obj) Engine.DestroyNow(obj);
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            Transform root = go.transform;
            while (root.parent != null) root = root.parent;
            root.gameObject.SetScene(SceneManagement.SceneManager.DontDestroyScene, true);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
            => Instantiate(original, position, rotation, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            // Only a GameObject or a Component can be copied in this stub. Anything else, such as
            // a ScriptableObject, throws the null-object ArgumentException, while Unity
            // instantiates any Object.
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null) throw new ArgumentException("The Object you want to instantiate is null.");
            var map = new Dictionary<Object, Object>();
            GameObject copy = Cloner.Clone(source, map, parent);
            copy.name = source.name + "(Clone)";
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            Cloner.Activate(copy);
            return (T)map[original];
        }

        public static T FindFirstObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>(FindObjectsInactive.Exclude);
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object
            => FindAll<T>(findObjectsInactive).FirstOrDefault();
        /// <summary>
        /// The sort mode is ignored in both overloads, so results come in the order of
        /// GameObject.AllObjects, while Unity sorts by instance ID when asked to.
        /// </summary>
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object
            => FindAll<T>(FindObjectsInactive.Exclude).ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object
            => FindAll<T>(findObjectsInactive).ToArray();

        static IEnumerable<T> FindAll<T>(FindObjectsInactive inactive) where T : Object
        {
            foreach (GameObject go in GameObject.AllObjects.ToArray())
            {
                if (go.IsDestroyed || (inactive == FindObjectsInactive.Exclude && !go.activeInHierarchy)) continue;
                if (go is T g) { yield return g; continue; }
                foreach (Component c in go.Components)
                {
                    if (c is T t && !c.IsDestroyed) yield return t;
                }
            }
        }
    }

    /// <summary>Deep copy of a GameObject tree, as Instantiate does: serialized fields copied, references inside the tree remapped.</summary>
    static class Cloner
    {
        internal static GameObject Clone(GameObject source, Dictionary<Object, Object> map, Transform parent)
        {
            var pairs = new List<(Component, Component)>();
            GameObject copy = CloneTree(source, map, pairs, parent);
            foreach (var (from, to) in pairs)
            {
                CopyFields(from, to, map);
            }
            return copy;
        }

        static GameObject CloneTree(GameObject source, Dictionary<Object, Object> map, List<(Component, Component)> pairs, Transform parent)
        {
            var copy = new GameObject(source.name, silent: true);
            copy.SetActiveSilently(source.activeSelf);
            copy.tag = source.tag;
            copy.layer = source.layer;
            map[source] = copy;
            if (source.transform.GetType() != typeof(Transform))
            {
                copy.ReplaceTransform(source.transform.GetType());
            }
            map[source.transform] = copy.transform;
            if (parent != null) copy.transform.SetParentRaw(parent);
            pairs.Add((source.transform, copy.transform));
            foreach (Component c in source.Components)
            {
                if (c is Transform || c.IsDestroyed) continue;
                Component created = copy.AddComponentRaw(c.GetType());
                map[c] = created;
                pairs.Add((c, created));
            }
            foreach (Transform child in source.transform.Children.ToArray())
            {
                CloneTree(child.gameObject, map, pairs, copy.transform);
            }
            return copy;
        }

        static void CopyFields(Component from, Component to, Dictionary<Object, Object> map)
        {
            bool engineType = from.GetType().Assembly == typeof(Object).Assembly;
            for (Type t = from.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (t == typeof(Transform) && !f.Name.StartsWith("local")) continue;
                    if (!engineType && !IsSerialized(f)) continue;
                    object v = CopyValue(f.GetValue(from), f.FieldType, map, engineType);
                    if (v != Skip) f.SetValue(to, v);
                }
            }
            if (from is Behaviour fromB && to is Behaviour toB) toB.SetEnabledSilently(fromB.enabled);
        }

        static readonly object Skip = new object();

        static bool IsSerialized(FieldInfo f)
        {
            if (f.IsInitOnly || f.IsLiteral || f.IsDefined(typeof(NonSerializedAttribute))) return false;
            return f.IsPublic || f.IsDefined(typeof(SerializeField));
        }

        static object CopyValue(object v, Type tipo, Dictionary<Object, Object> map, bool engineType)
        {
            switch (v)
            {
                case null: return null;
                case Object o: return map.TryGetValue(o, out Object m) ? m : o;
                case string: return v;
                case Array arr:
                {
                    var created = Array.CreateInstance(arr.GetType().GetElementType(), arr.Length);
                    for (int i = 0; i < arr.Length; i++)
                    {
                        object e = CopyValue(arr.GetValue(i), arr.GetType().GetElementType(), map, engineType);
                        created.SetValue(e == Skip ? null : e, i);
                    }
                    return created;
                }
            }
            Type vt = v.GetType();
            if (vt.IsValueType) return v;
            if (vt.IsGenericType && vt.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(vt);
                foreach (object e in (IList)v)
                {
                    object c = CopyValue(e, vt.GetGenericArguments()[0], map, engineType);
                    list.Add(c == Skip ? null : c);
                }
                return list;
            }
            if (vt.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(vt))
            {
                object created = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(vt);
                for (Type t = vt; t != null && t != typeof(object); t = t.BaseType)
                {
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        object c = CopyValue(f.GetValue(v), f.FieldType, map, engineType);
                        f.SetValue(created, c == Skip ? null : c);
                    }
                }
                return created;
            }
            return engineType ? v : Skip;
        }

        /// <summary>As the engine's serializer does for a new script: null arrays, lists, strings and serializable objects in serialized fields become empty ones.</summary>
        internal static void FillSerialized(object target, int depth)
        {
            if (depth > 7) return;
            for (Type t = target.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (!IsSerialized(f) || f.GetValue(target) != null) continue;
                    Type ft = f.FieldType;
                    if (ft == typeof(string)) f.SetValue(target, "");
                    else if (ft.IsArray && ft.GetArrayRank() == 1) f.SetValue(target, Array.CreateInstance(ft.GetElementType(), 0));
                    else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) f.SetValue(target, Activator.CreateInstance(ft));
                    else if (ft.IsClass && !typeof(Object).IsAssignableFrom(ft) && ft.IsDefined(typeof(SerializableAttribute), false) && ft.GetConstructor(Type.EmptyTypes) != null)
                    {
                        object v = Activator.CreateInstance(ft);
                        FillSerialized(v, depth + 1);
                        f.SetValue(target, v);
                    }
                }
            }
        }

        /// <summary>Runs Awake/OnEnable on the new tree once it is complete.</summary>
        internal static void Activate(GameObject copy) => copy.NotifyActivation();
    }

    /// <summary>A data asset made by script.</summary>
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            // Only the constructor runs here, whereas Unity's CreateInstance also calls the new
            // instance's Awake and OnEnable.
            T so = (T)Activator.CreateInstance(typeof(T), true);
            so.name = typeof(T).Name;
            return so;
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    /// <summary>
    /// These attribute constructors discard their arguments, unlike Unity, whose HeaderAttribute,
    /// TooltipAttribute, RangeAttribute and MinAttribute keep them in public fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)] public class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Field)] public class TooltipAttribute : Attribute { public TooltipAttribute(string tooltip) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class RangeAttribute : Attribute { public RangeAttribute(float min, float max) { } }
    [AttributeUsage(AttributeTargets.Field)] public sealed class MinAttribute : Attribute { public MinAttribute(float min) { } }
    [AttributeUsage(AttributeTargets.Class)] public sealed class CreateAssetMenuAttribute : Attribute { public string menuName { get; set; } public string fileName { get; set; } }

    /// <summary>Components added with this one when it is added (honoured by AddComponent).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
    public sealed class RequireComponent : Attribute
    {
        internal readonly Type[] Types;
        public RequireComponent(Type requiredComponent) { Types = new[] { requiredComponent }; }
        public RequireComponent(Type requiredComponent, Type requiredComponent2) { Types = new[] { requiredComponent, requiredComponent2 }; }
    }

    public enum RuntimeInitializeLoadType { AfterSceneLoad = 0, BeforeSceneLoad = 1, SubsystemRegistration = 4 }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute
    {
        internal readonly RuntimeInitializeLoadType LoadType;
        public RuntimeInitializeOnLoadMethodAttribute(RuntimeInitializeLoadType loadType) { LoadType = loadType; }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    [System.Serializable]
    public class UnityEvent
    {
        readonly System.Collections.Generic.List<UnityAction> listeners = new System.Collections.Generic.List<UnityAction>();
        public UnityEvent() { }
        public void AddListener(UnityAction call) => listeners.Add(call);
        public void Invoke()
        {
            foreach (UnityAction a in listeners.ToArray()) a();
        }
    }
}
