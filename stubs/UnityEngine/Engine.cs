// Stand-in for the Unity engine: the player loop (lifecycle messages, coroutines, deferred destruction,
// scene loads) and the host side that drives it: boot, frames, input, the visible texts.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();
        static readonly List<(Object obj, float at)> destroyQueue = new List<(Object, float)>();
        static float fixedAccumulator;

        internal static MethodInfo FindMessage(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                // Only parameterless methods are found, and messages are always invoked with no
                // arguments. A handler declared with a parameter, such as Unity's collision and
                // trigger callbacks, is not found by this lookup.
                m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            }
            messages[(type, name)] = m;
            return m;
        }

        /// <summary>Calls a message by name, private ones included; an exception is logged, as the engine does.</summary>
        internal static void SendMessage(MonoBehaviour mb, string name)
        {
            MethodInfo m = FindMessage(mb.GetType(), name);
            if (m == null) return;
            try
            {
                object r = m.Invoke(mb, null);
                if (r is System.Collections.IEnumerator e && name == "Start") mb.StartCoroutine(e);
            }
            catch (TargetInvocationException e)
            {
                LogException(e.InnerException ?? e);
            }
        }

        internal static void LogException(Exception e)
        {
            EngineHost.Exceptions.Add(e);
            Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        internal static void Awaken(MonoBehaviour mb)
        {
            if (!mb.Awoken)
            {
                mb.Awoken = true;
                SendMessage(mb, "Awake");
            }
            if (mb.enabled && !mb.IsDestroyed && mb.gameObject.activeInHierarchy) SendMessage(mb, "OnEnable");
        }

        /// <summary>Sends Awake/OnEnable or OnDisable to the objects whose activeInHierarchy changed.</summary>
        internal static void NotifyActiveChanges(List<(GameObject g, bool was)> before)
        {
            foreach (var (g, was) in before)
            {
                bool now = g.activeInHierarchy;
                if (now == was) continue;
                foreach (MonoBehaviour mb in g.Components.OfType<MonoBehaviour>().ToArray())
                {
                    if (mb.IsDestroyed) continue;
                    if (now)
                    {
                        Awaken(mb);
                    }
                    else
                    {
                        if (mb.Awoken && mb.enabled) SendMessage(mb, "OnDisable");
                        mb.StopAllCoroutines();
                    }
                }
            }
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            destroyQueue.Add((obj, Time.time + Math.Max(0f, t)));
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.IsDestroyed) return;
            if (obj is GameObject go)
            {
                foreach (GameObject g in go.Subtree().Reverse().ToList()) DestroyOne(g);
                go.transform.SetParentRaw(null);
            }
            else if (obj is Transform t)
            {
                DestroyNow(t.gameObject);
            }
            else if (obj is Component c)
            {
                DestroyComponent(c);
                c.gameObject?.Components.Remove(c);
            }
            else
            {
                obj.IsDestroyed = true;
            }
        }

        static void DestroyOne(GameObject g)
        {
            bool active = g.activeInHierarchy;
            foreach (Component c in g.Components.ToArray())
            {
                if (c is MonoBehaviour mb && active && mb.Awoken && mb.enabled && !mb.IsDestroyed) SendMessage(mb, "OnDisable");
            }
            foreach (Component c in g.Components.ToArray()) DestroyComponent(c);
            g.IsDestroyed = true;
            GameObject.AllObjects.Remove(g);
        }

        static void DestroyComponent(Component c)
        {
            if (c.IsDestroyed) return;
            if (c is MonoBehaviour mb)
            {
                if (mb.gameObject.activeInHierarchy && mb.Awoken && mb.enabled && !mb.gameObject.IsDestroyed) SendMessage(mb, "OnDisable");
                mb.StopAllCoroutines();
                mb.Invokes.Clear();
                if (mb.Awoken) SendMessage(mb, "OnDestroy");
            }
            c.IsDestroyed = true;
        }

        static IEnumerable<MonoBehaviour> Live()
        {
            return GameObject.AllObjects.ToArray()
                .SelectMany(g => g.Components.OfType<MonoBehaviour>().ToArray())
                .ToArray()
                .Where(mb => !mb.IsDestroyed && mb.isActiveAndEnabled);
        }

        static void RunStarts()
        {
            for (int guard = 0; guard < 10; guard++)
            {
                var pending = Live().Where(mb => !mb.Started && mb.Awoken).ToList();
                if (pending.Count == 0) return;
                foreach (MonoBehaviour mb in pending)
                {
                    if (mb.Started || !mb.isActiveAndEnabled) continue;
                    mb.Started = true;
                    SendMessage(mb, "Start");
                }
            }
        }

        static void Broadcast(string message)
        {
            foreach (MonoBehaviour mb in Live())
            {
                if (mb.isActiveAndEnabled && mb.Started) SendMessage(mb, message);
            }
        }

        internal static void Frame(float dt)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = dt;
            Time.unscaledTime += dt;
            // Advances by the simulated dt, so realtimeSinceStartup is driven by frames; Unity
            // reports wall-clock time instead. Two frames of 1/60 add about 0.0333 here, however
            // much time really passed.
            Time.realtimeSinceStartup += dt;
            Time.deltaTime = dt * Time.timeScale;
            RunStarts();

            float frameTime = Time.time + Time.deltaTime;
            // Unity caps each frame's delta at Time.maximumDeltaTime before it feeds fixed steps,
            // but nothing caps it here. So Frame(1f) with a fixed step of 0.02 runs about 50
            // FixedUpdate and physics steps in one frame.
            fixedAccumulator += Time.deltaTime;
            while (fixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                fixedAccumulator -= Time.fixedDeltaTime;
                float scaled = Time.deltaTime;
                Time.deltaTime = Time.fixedDeltaTime;
                Time.time += Time.fixedDeltaTime;
                Broadcast("FixedUpdate");
                Rigidbody2D.StepAll(Time.fixedDeltaTime);
                Time.deltaTime = scaled;
            }
            Time.time = frameTime;

            Broadcast("Update");
            RunInvokes();
            RunCoroutines();
            Broadcast("LateUpdate");

            foreach (var d in destroyQueue.ToArray())
            {
                if (d.at <= Time.time)
                {
                    destroyQueue.Remove(d);
                    if (d.obj) DestroyNow(d.obj);
                }
            }
            if (SceneManager.Pending is int next)
            {
                SceneManager.Pending = null;
                LoadScene(next);
            }
            InputSystem.InputSystemHost.EndFrame();
        }

        static void RunInvokes()
        {
            foreach (MonoBehaviour mb in Live())
            {
                foreach (RepeatingInvoke inv in mb.Invokes.ToArray())
                {
                    while (inv.Next <= Time.time && mb.isActiveAndEnabled && mb.Invokes.Contains(inv))
                    {
                        inv.Next += inv.Rate > 0f ? inv.Rate : float.PositiveInfinity;
                        SendMessage(mb, inv.Method);
                    }
                }
            }
        }

        static void RunCoroutines()
        {
            var all = GameObject.AllObjects.ToArray()
                .SelectMany(g => g.Components.OfType<MonoBehaviour>().ToArray())
                .SelectMany(mb => mb.Coroutines.ToArray()).ToList();
            foreach (Coroutine c in all)
            {
                if (c.Owner.IsDestroyed || !c.Owner.gameObject.activeInHierarchy) continue;
                if (c.Ready()) c.Step();
            }
            foreach (GameObject g in GameObject.AllObjects.ToArray())
                foreach (MonoBehaviour mb in g.Components.OfType<MonoBehaviour>())
                    mb.Coroutines.RemoveAll(c => c.Finished);
        }

        internal static void LoadScene(int index)
        {
            foreach (GameObject g in GameObject.AllObjects.ToArray())
            {
                if (!g.IsDestroyed && g.transform.parent == null && g.scene != SceneManager.DontDestroyScene) DestroyNow(g);
            }
            destroyQueue.RemoveAll(d => !d.obj);
            SceneManager.LoadNow(index);
        }

        internal static void Reset()
        {
            foreach (GameObject g in GameObject.AllObjects.ToArray())
            {
                if (!g.IsDestroyed && g.transform.parent == null) DestroyNow(g);
            }
            GameObject.AllObjects.Clear();
            destroyQueue.Clear();
            fixedAccumulator = 0f;
        }
    }

    /// <summary>
    /// Host side of the stand-in: what the engine's player does around the game's scripts. The host (the
    /// example program, the tests) boots, registers the build list and scene contents, steps frames and sets input.
    /// </summary>
    public static class EngineHost
    {
        /// <summary>Exceptions that game scripts threw (the engine logs them and goes on).</summary>
        public static readonly List<Exception> Exceptions = new List<Exception>();

        public static bool QuitRequested => Application.QuitRequested;
        public static string ActiveSceneName => SceneManager.GetActiveScene().name;

        /// <summary>A fresh world: every object gone, time scale 1, input released, an empty active scene of that name.</summary>
        public static void Reset(string sceneName = "Untitled")
        {
            Engine.Reset();
            Time.Reset();
            SceneManager.Pending = null;
            SceneManager.Builders.Clear();
            InputSystem.InputSystemHost.Reset();
            Application.QuitRequested = false;
            // Every reset pins the platform to LinuxPlayer and the safe area to the full 1920x1080
            // screen, whatever machine runs the host; Unity reports the real platform and the
            // device's safe area.
            Application.platform = RuntimePlatform.LinuxPlayer;
            Screen.safeArea = new Rect(0f, 0f, 1920f, 1080f);
            Exceptions.Clear();
            SceneManager.SetActive(sceneName);
        }

        public static void SetBuildList(params string[] names)
        {
            SceneManager.BuildList.Clear();
            SceneManager.BuildList.AddRange(names);
        }

        /// <summary>What the editor would have placed in the scene: built when the scene loads.</summary>
        public static void RegisterScene(string name, Action build) => SceneManager.Builders[name] = build;

        /// <summary>Starts the game as entering play mode does: the start-up hooks by load type around the loading of build index 0.</summary>
        public static void Boot(params Assembly[] game)
        {
            var hooks = game
                .SelectMany(a => a.GetTypes())
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                .Select(m => (m, a: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>()))
                .Where(x => x.a != null)
                .Select(x => (m: x.m, t: x.a.LoadType)).ToList();
            void Run(RuntimeInitializeLoadType type)
            {
                foreach (var (m, t) in hooks.Where(h => h.t == type))
                {
                    try { m.Invoke(null, null); }
                    catch (TargetInvocationException e) { Engine.LogException(e.InnerException ?? e); }
                }
            }
            Run(RuntimeInitializeLoadType.SubsystemRegistration);
            Run(RuntimeInitializeLoadType.BeforeSceneLoad);
            if (SceneManager.BuildList.Count > 0) Engine.LoadScene(0);
            Run(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        public static void Frame(float dt = 1f / 60f) => Engine.Frame(dt);

        public static void Run(float seconds, float dt = 1f / 60f)
        {
            for (float t = 0f; t < seconds - 1e-6f; t += dt) Engine.Frame(dt);
        }

        /// <summary>A key of Keyboard (by its property name less "Key": "downArrow", "enter"...) held for one frame.</summary>
        public static bool PressKey(string keyName)
        {
            var key = InputSystem.Keyboard.current.GetKeyByName(keyName);
            if (key == null) return false;
            key.SetPressed(true);
            Frame();
            key.SetPressed(false);
            Frame();
            return true;
        }

        /// <summary>The active Text and TMP_Text contents, in hierarchy order.</summary>
        public static List<string> VisibleTexts() => UiDump.VisibleTexts();
    }
}
