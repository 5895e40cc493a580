// Stand-in for Unity's player loop, object registry and Time: plain code so the game builds and runs
// without the engine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// maximumDeltaTime is read-only here, fixed at a third of a second, and there is no
    /// fixedDeltaTime; in Unity game code can set both.
    /// </summary>
    public static class Time
    {
        public static float deltaTime { get; internal set; }
        public static float unscaledDeltaTime { get; internal set; }
        public static float time { get; internal set; }
        public static float unscaledTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        // Like the engine's default maximumDeltaTime, one long frame counts as at most a third of a second.
        public static float maximumDeltaTime => 1f / 3f;
    }

    internal static class Engine
    {
        internal static readonly List<GameObject> Objects = new List<GameObject>();
        internal static readonly List<Component> Components = new List<Component>();
        internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
        internal static readonly List<Object> PendingDestroys = new List<Object>();
        internal static readonly List<Exception> Errors = new List<Exception>();
        internal static bool IsPlaying;
        internal static string GameDirectory = AppContext.BaseDirectory;
        internal static int FrameCount => Time.frameCount;
        static readonly Dictionary<(Type, string), MethodInfo> messages = new Dictionary<(Type, string), MethodInfo>();

        internal static IEnumerable<T> Live<T>() where T : class =>
            Components.ToArray().Where(c => !c.IsDestroyed && c.gameObject.activeInHierarchy).OfType<T>();

        static MethodInfo Message(Type type, string name)
        {
            if (messages.TryGetValue((type, name), out MethodInfo found)) return found;
            for (Type t = type; found == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
                found = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
            return messages[(type, name)] = found;
        }

        // Calls a message such as Update on a MonoBehaviour if its class has one; an exception is
        // logged and kept, and the loop goes on as the engine's does.
        internal static void Send(Behaviour behaviour, string name)
        {
            if (!(behaviour is MonoBehaviour)) return;
            MethodInfo method = Message(behaviour.GetType(), name);
            if (method == null) return;
            try { method.Invoke(behaviour, null); }
            catch (TargetInvocationException e) { Errors.Add(e.InnerException); Debug.LogError(e.InnerException); }
        }

        // A component on an object that is (or becomes) active: Awake once, then OnEnable if enabled.
        internal static void Activate(Component component)
        {
            if (component.IsDestroyed) return;
            if (component is MonoBehaviour mb && !mb.awoken)
            {
                mb.awoken = true;
                Send(mb, "Awake");
            }
            if (component is Behaviour b && b.isActiveAndEnabled) Send(b, "OnEnable");
        }

        static readonly Dictionary<Type, int> orders = new Dictionary<Type, int>();
        static int Order(Type type)
        {
            if (!orders.TryGetValue(type, out int order)) orders[type] = order = type.GetCustomAttribute<DefaultExecutionOrder>(true)?.order ?? 0;
            return order;
        }

        static MonoBehaviour[] Behaviours() =>
            Components.OfType<MonoBehaviour>().OrderBy(b => Order(b.GetType())).ToArray();

        /// <summary>
        /// A frame here has no FixedUpdate or physics step. Unity also runs FixedUpdate on a fixed
        /// timestep before each Update pass, so FixedUpdate methods never run in this stub.
        /// </summary>
        internal static void Step(float seconds)
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = seconds;
            Time.unscaledTime += seconds;
            Time.deltaTime = Mathf.Min(seconds, Time.maximumDeltaTime) * Time.timeScale;
            Time.time += Time.deltaTime;
            InputSystem.InputState.BeginFrame();
            foreach (MonoBehaviour b in Behaviours())
                if (!b.started && b.isActiveAndEnabled) { b.started = true; Send(b, "Start"); }
            // Behaviours added after the Start pass are not started, so one ordered list serves
            // both Update and LateUpdate.
            MonoBehaviour[] behaviours = Behaviours();
            foreach (MonoBehaviour b in behaviours) if (b.started && b.isActiveAndEnabled) Send(b, "Update");
            foreach (Coroutine c in Coroutines.ToArray())
                if (!c.Done && c.Ready)
                    try { c.Advance(); }
                    catch (Exception e) { c.Stop(); Errors.Add(e); Debug.LogError(e); }
            foreach (MonoBehaviour b in behaviours) if (b.started && b.isActiveAndEnabled) Send(b, "LateUpdate");
            UI.Graphic.RebuildDirtyGraphics();
            FlushDestroys();
        }

        internal static void FlushDestroys()
        {
            while (PendingDestroys.Count > 0)
            {
                Object obj = PendingDestroys[0];
                PendingDestroys.RemoveAt(0);
                obj.DestroyPending = false;
                Object.DestroyImmediate(obj);
            }
        }

        internal static void Boot(Assembly game)
        {
            GameDirectory = Path.GetDirectoryName(game.Location);
            IsPlaying = true;
            var loadTypes = new[] { RuntimeInitializeLoadType.SubsystemRegistration, RuntimeInitializeLoadType.AfterAssembliesLoaded,
                RuntimeInitializeLoadType.BeforeSplashScreen, RuntimeInitializeLoadType.BeforeSceneLoad, RuntimeInitializeLoadType.AfterSceneLoad };
            var methods = game.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Select(m => (method: m, attribute: m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>())).Where(x => x.attribute != null).ToList();
            foreach (RuntimeInitializeLoadType loadType in loadTypes)
                foreach (var (method, attribute) in methods)
                    if (attribute.loadType == loadType) method.Invoke(null, null);
        }

        internal static void Shutdown()
        {
            foreach (MonoBehaviour b in Behaviours()) if (b.awoken) Send(b, "OnApplicationQuit");
            foreach (GameObject go in Objects.ToArray()) if (go.transform.parent == null) go.DestroyNow();
            Objects.Clear(); Components.Clear(); Coroutines.Clear(); PendingDestroys.Clear(); Errors.Clear();
            IsPlaying = false;
            Time.deltaTime = Time.unscaledDeltaTime = Time.time = Time.unscaledTime = 0f;
            Time.timeScale = 1f;
            Time.frameCount = 0;
            InputSystem.InputState.Reset();
            PlayerPrefs.Unload();
        }
    }
}
