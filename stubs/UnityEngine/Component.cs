// Stand-in for Unity's Component, Behaviour, MonoBehaviour and coroutines: plain code so the game
// builds and runs without the engine.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject owner;
        public GameObject gameObject => owner;
        public Transform transform => owner.transform;
        public string tag { get => owner.tag; set => owner.tag = value; }
        public bool CompareTag(string tag) => owner.CompareTag(tag);
        public T GetComponent<T>() => owner.GetComponent<T>();
        public T[] GetComponents<T>() => owner.GetComponents<T>();
        public T GetComponentInChildren<T>(bool includeInactive = false) => owner.GetComponentInChildren<T>(includeInactive);
        public T[] GetComponentsInChildren<T>(bool includeInactive = false) => owner.GetComponentsInChildren<T>(includeInactive);
        public T GetComponentInParent<T>(bool includeInactive = false) => owner.GetComponentInParent<T>(includeInactive);
    }

    public class Behaviour : Component
    {
        internal bool enabledSelf = true;
        public bool enabled
        {
            get => enabledSelf;
            set
            {
                if (enabledSelf == value) return;
                enabledSelf = value;
                if (IsDestroyed || !owner.activeInHierarchy) return;
                if (value) Engine.Activate(this);
                else Engine.Send(this, "OnDisable");
            }
        }
        public bool isActiveAndEnabled => enabledSelf && !IsDestroyed && owner.activeInHierarchy;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, started;
        internal readonly List<Coroutine> coroutines = new List<Coroutine>();

        /// <summary>
        /// Nothing checks the object's state here. Unity refuses to start a coroutine on an
        /// inactive GameObject, logging an error and returning null, while this stub starts it and
        /// runs its first step at once.
        /// </summary>
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new Coroutine(this, routine);
            coroutines.Add(coroutine);
            Engine.Coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }
        public void StopAllCoroutines() { foreach (Coroutine c in coroutines.ToArray()) c.Stop(); }
    }

    public class YieldInstruction { }
    public sealed class WaitForSeconds : YieldInstruction { internal readonly float seconds; public WaitForSeconds(float seconds) { this.seconds = seconds; } }
    /// <summary>
    /// Derives from YieldInstruction here; in Unity WaitForSecondsRealtime is a
    /// CustomYieldInstruction, an IEnumerator whose keepWaiting property decides when it ends.
    /// </summary>
    public sealed class WaitForSecondsRealtime : YieldInstruction { internal readonly float seconds; public WaitForSecondsRealtime(float time) { seconds = time; } }

    // Runs an enumerator a step at a time: null waits a frame, WaitForSeconds waits in scaled time,
    // WaitForSecondsRealtime in unscaled time, and a nested enumerator or coroutine runs to its end first.
    public sealed class Coroutine : YieldInstruction
    {
        readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        float resumeTime = float.NegativeInfinity, resumeRealtime = float.NegativeInfinity;
        Coroutine waitingOn;
        internal bool Done;
        internal int lastFrame;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine) { this.owner = owner; stack.Push(routine); }

        internal void Stop() { Done = true; owner.coroutines.Remove(this); Engine.Coroutines.Remove(this); }

        internal bool Ready => lastFrame < Time.frameCount && Time.time >= resumeTime && Time.unscaledTime >= resumeRealtime && (waitingOn == null || waitingOn.Done);

        internal void Advance()
        {
            waitingOn = null;
            lastFrame = Time.frameCount;
            while (!Done)
            {
                IEnumerator top = stack.Peek();
                if (!top.MoveNext())
                {
                    stack.Pop();
                    if (stack.Count == 0) { Stop(); return; }
                    continue;
                }
                switch (top.Current)
                {
                    case IEnumerator nested: stack.Push(nested); continue;
                    case WaitForSeconds w: resumeTime = Time.time + w.seconds; return;
                    case WaitForSecondsRealtime w: resumeRealtime = Time.unscaledTime + w.seconds; return;
                    case Coroutine other: waitingOn = other; return;
                    default: resumeTime = resumeRealtime = float.NegativeInfinity; return;
                }
            }
        }
    }
}
