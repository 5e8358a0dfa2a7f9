// Stand-in for the Unity engine: Component, Behaviour and MonoBehaviour (coroutines, InvokeRepeating).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Component : Object
    {
        GameObject owner;

        internal void Attach(GameObject go) => owner = go;

        public GameObject gameObject => owner;
        /// <summary>Its GameObject's transform. Read on a destroyed component it throws, as in the engine.</summary>
        public Transform transform => IsDestroyed ? throw new InvalidOperationException("The object of type " + GetType().Name + " has been destroyed.") : owner?.transform;
        public override string name { get => owner != null ? owner.name : base.name; set { if (owner != null) owner.name = value; else base.name = value; } }

        public bool CompareTag(string tag) => owner.CompareTag(tag);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T GetComponentInChildren<T>() => owner.GetComponentInChildren<T>();
        public T GetComponentInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        public T[] GetComponentsInChildren<T>() => owner.GetComponentsInChildren<T>(false);
        public T[] GetComponentsInChildren<T>(bool includeInactive) => owner.GetComponentsInChildren<T>(includeInactive);
        /// <summary>
        /// Walks up from this object and returns the first match, even on inactive GameObjects.
        /// Unity's GetComponentInParent without includeInactive skips inactive ones, so the result
        /// can differ under a deactivated parent.
        /// </summary>
        public T GetComponentInParent<T>()
        {
            for (Transform t = transform; t != null; t = t.parent)
            {
                T c = t.gameObject.GetComponent<T>();
                if (c != null) return c;
            }
            return default;
        }
    }

    public class Behaviour : Component
    {
        bool enabledValue = true;

        public bool enabled
        {
            get => enabledValue;
            set
            {
                if (enabledValue == value) return;
                enabledValue = value;
                if (this is MonoBehaviour mb && gameObject != null && gameObject.activeInHierarchy && mb.Awoken)
                {
                    Engine.SendMessage(mb, value ? "OnEnable" : "OnDisable");
                }
            }
        }

        internal void SetEnabledSilently(bool value) => enabledValue = value;

        public bool isActiveAndEnabled => enabledValue && gameObject != null && gameObject.activeInHierarchy && !IsDestroyed;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool Awoken;
        internal bool Started;
        internal readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal readonly List<RepeatingInvoke> Invokes = new List<RepeatingInvoke>();

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var c = new Coroutine(this, routine);
            Coroutines.Add(c);
            c.Step();
            return c;
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null) routine.Finished = true;
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in Coroutines) c.Finished = true;
            Coroutines.Clear();
        }

        /// <summary>Calls the named method after <paramref name="time"/> scaled seconds, then every <paramref name="repeatRate"/> seconds.</summary>
        public void InvokeRepeating(string methodName, float time, float repeatRate)
        {
            Invokes.Add(new RepeatingInvoke { Method = methodName, Next = Time.time + time, Rate = repeatRate });
        }
    }

    internal sealed class RepeatingInvoke
    {
        internal string Method;
        internal float Next;
        internal float Rate;
    }

    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) { Seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float Seconds;
        public WaitForSecondsRealtime(float time) { Seconds = time; }
    }

    /// <summary>A running coroutine: a stack of enumerators (nested ones run inside it) and what it waits for.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour Owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal bool Finished;
        int waitFrame;
        float resumeAt = float.MinValue;
        bool realtime;
        Coroutine waitingFor;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Owner = owner;
            stack.Push(routine);
        }

        internal bool Ready()
        {
            if (Finished) return false;
            if (waitingFor != null) return waitingFor.Finished;
            if (resumeAt != float.MinValue) return (realtime ? Time.unscaledTime : Time.time) >= resumeAt;
            return Time.frameCount > waitFrame;
        }

        /// <summary>Runs the coroutine up to its next yield.</summary>
        internal void Step()
        {
            waitingFor = null;
            resumeAt = float.MinValue;
            while (!Finished)
            {
                IEnumerator top = stack.Peek();
                bool more;
                try
                {
                    more = top.MoveNext();
                }
                catch (Exception e)
                {
                    Engine.LogException(e);
                    Finished = true;
                    return;
                }
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) Finished = true;
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested:
                        stack.Push(nested);
                        continue;
                    case Coroutine other:
                        waitingFor = other;
                        return;
                    case WaitForSeconds w:
                        resumeAt = Time.time + w.Seconds;
                        realtime = false;
                        return;
                    case WaitForSecondsRealtime w:
                        resumeAt = Time.unscaledTime + w.Seconds;
                        realtime = true;
                        return;
                    default:
                        waitFrame = Time.frameCount;
                        return;
                }
            }
        }
    }
}
