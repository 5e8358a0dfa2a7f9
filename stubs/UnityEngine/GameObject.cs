// Stand-in for the Unity engine: GameObject (components, active state, tag, layer, scene).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

    public sealed class GameObject : Object
    {
        /// <summary>Every live GameObject, in creation order (the host walks roots from it).</summary>
        internal static readonly List<GameObject> AllObjects = new List<GameObject>();
        internal readonly List<Component> Components = new List<Component>();
        bool activeSelfValue = true;
        Scene sceneValue;

        public GameObject(string name) : this(name, false) { }

        public GameObject(string name, params Type[] components) : this(name, false)
        {
            foreach (Type t in components) AddComponent(t);
        }

        internal GameObject(string name, bool silent)
        {
            this.name = name ?? "New Game Object";
            sceneValue = SceneManager.GetActiveScene();
            AllObjects.Add(this);
            var t = new Transform();
            t.Attach(this);
            Components.Add(t);
            transform = t;
        }

        public Transform transform { get; private set; }
        public GameObject gameObject => this;
        /// <summary>
        /// Any string is accepted as a tag here; Unity throws when a script assigns a tag that is
        /// not defined in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored here; Unity only allows layers 0 to 31 and reports an error for other
        /// values.
        /// </summary>
        public int layer { get; set; }
        public Scene scene => sceneValue;
        public bool activeSelf => activeSelfValue;
        public bool activeInHierarchy => !IsDestroyed && activeSelfValue && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string tag) => this.tag == tag;

        public void SetActive(bool value)
        {
            if (activeSelfValue == value) return;
            var before = Subtree().Select(g => (g, g.activeInHierarchy)).ToList();
            activeSelfValue = value;
            Engine.NotifyActiveChanges(before);
        }

        internal void SetActiveSilently(bool value) => activeSelfValue = value;

        internal void SetScene(Scene s, bool withChildren)
        {
            sceneValue = s;
            if (withChildren) foreach (GameObject g in Subtree()) g.sceneValue = s;
        }

        /// <summary>This object and all below it, parents first.</summary>
        internal IEnumerable<GameObject> Subtree()
        {
            yield return this;
            foreach (Transform c in transform.Children.ToArray())
                foreach (GameObject g in c.gameObject.Subtree()) yield return g;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal Component AddComponent(Type type)
        {
            Component c = AddComponentRaw(type);
            if (c is MonoBehaviour mb && activeInHierarchy) Engine.Awaken(mb);
            return c;
        }

        /// <summary>Adds the component and those it requires, without lifecycle messages.</summary>
        internal Component AddComponentRaw(Type type)
        {
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (!type.IsInstanceOfType(transform)) ReplaceTransform(type);
                return transform;
            }
            foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type req in rc.Types)
                {
                    if (GetComponent(req) == null) AddComponent(req);
                }
            }
            var c = (Component)Activator.CreateInstance(type, true);
            if (c is MonoBehaviour) Cloner.FillSerialized(c, 0);
            c.Attach(this);
            Components.Add(c);
            return c;
        }

        /// <summary>Swaps the plain Transform for a subclass (RectTransform), keeping place and children.</summary>
        internal void ReplaceTransform(Type type)
        {
            var old = transform;
            var t = (Transform)Activator.CreateInstance(type, true);
            t.Attach(this);
            t.TakeOver(old);
            Components[Components.IndexOf(old)] = t;
            transform = t;
            old.IsDestroyed = true;
        }

        public T GetComponent<T>() => (T)(object)Components.FirstOrDefault(c => c is T && !c.IsDestroyed);
        internal Component GetComponent(Type type) => Components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.IsDestroyed);
        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>(false).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            var r = new List<T>();
            foreach (GameObject g in Subtree())
            {
                if (!includeInactive && !g.activeInHierarchy) continue;
                r.AddRange(g.Components.Where(c => c is T && !c.IsDestroyed).Cast<T>());
            }
            return r.ToArray();
        }

        /// <summary>The first active object of that name; a path "a/b" looks below a root.</summary>
        public static GameObject Find(string name)
        {
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject g in AllObjects.ToArray())
            {
                if (!g.activeInHierarchy || g.name != parts[0]) continue;
                if (parts.Length == 1) return g;
                Transform t = g.transform.Find(string.Join("/", parts.Skip(1)));
                if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
            }
            return null;
        }

        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            var go = new GameObject(type.ToString());
            // Only a mesh filter and a renderer are added. Unity's CreatePrimitive also adds the
            // matching 3D collider, such as a BoxCollider for a cube or a SphereCollider for a
            // sphere.
            go.AddComponent<MeshFilter>().sharedMesh = new Mesh { name = type.ToString() };
            go.AddComponent<MeshRenderer>();
            return go;
        }

        internal void NotifyActivation()
        {
            Engine.NotifyActiveChanges(Subtree().Select(g => (g, false)).ToList());
        }
    }
}
