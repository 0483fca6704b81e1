// Stand-in for Unity's player loop (Unity can't be had here): EngineHost is the host-facing side that
// runs frames in game time and sends messages; Time is what the game reads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal static List<GameObject> objects = new List<GameObject>();
        internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static List<Coroutine> coroutines = new List<Coroutine>();
        internal static List<Object> pendingDestroy = new List<Object>();
        internal static GameObject assetRoot;
        static readonly Dictionary<(Type, string), MethodInfo> methods = new Dictionary<(Type, string), MethodInfo>();

        public static event Action OnReset;

        public static GameObject AssetRoot
        {
            get
            {
                if (!assetRoot)
                    assetRoot = new GameObject("AssetRoot") { activeSelf = false };
                return assetRoot;
            }
        }

        public static IEnumerable<GameObject> Roots =>
            objects.Where(g => g.transform.parent == null && !ReferenceEquals(g, assetRoot)).ToList();

        public static void Frame()
        {
            // Each frame is a fixed step, unlike Unity's measured frame time. A targetFrameRate of
            // -1 gives 1/60 s, and 30 gives 1/30 s.
            double dt = 1.0 / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 60);
            Time.now += dt;
            Time.deltaTime = (float)dt;
            Time.frameCount++;
            Input.NextFrame();
            behaviours.RemoveAll(b => b.destroyed);
            for (int i = 0; i < behaviours.Count; i++)
            {
                var b = behaviours[i];
                if (b.awoken && !b.started && !b.destroyed && b.isActiveAndEnabled)
                {
                    b.started = true;
                    Send(b, "Start");
                }
            }
            // Only Start and Update are sent each frame. Unity's LateUpdate, FixedUpdate and other
            // per-frame messages never arrive in this stub.
            foreach (var b in behaviours.ToArray())
                if (b.started && !b.destroyed && b.isActiveAndEnabled)
                    Send(b, "Update");
            Coroutine.RunFrame();
            Coroutine.RunEndOfFrame();
            var dying = pendingDestroy.ToArray();
            pendingDestroy.Clear();
            foreach (var obj in dying)
                Object.DestroyNow(obj);
        }

        public static void Run(float seconds)
        {
            double end = Time.now + seconds;
            while (Time.now < end - 1e-6)
                Frame();
        }

        /// <summary>
        /// Sent only when the host calls this, whereas Unity sends it when the application itself
        /// is paused or resumed.
        /// </summary>
        public static void SendApplicationPause(bool paused)
        {
            foreach (var b in behaviours.ToArray())
                if (!b.destroyed && b.isActiveAndEnabled)
                    Send(b, "OnApplicationPause", paused);
        }

        public static void Reset()
        {
            foreach (var g in objects)
            {
                g.destroyed = true;
                g.components.ForEach(c => c.destroyed = true);
            }
            objects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroy.Clear();
            assetRoot = null;
            Time.now = 0;
            Time.deltaTime = 0;
            Time.frameCount = 0;
            Input.Reset();
            PlayerPrefs.cache = null;
            OnReset?.Invoke();
        }

        // Awake/OnEnable or OnDisable, as the new state asks, in hierarchy order over the subtree.
        internal static void Propagate(GameObject root)
        {
            foreach (var b in Behaviours(root.Tree()))
                b.Refresh();
        }

        internal static List<MonoBehaviour> Behaviours(List<GameObject> tree) =>
            tree.SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        // The message method of that name, private or not, the most derived class's one.
        internal static void Send(MonoBehaviour b, string message, object arg = null)
        {
            var type = b.GetType();
            if (!methods.TryGetValue((type, message), out var method))
            {
                int args = message == "OnApplicationPause" ? 1 : 0;
                for (var t = type; method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .FirstOrDefault(m => m.Name == message && m.GetParameters().Length == args);
                methods[(type, message)] = method;
            }
            if (method == null)
                return;
            try
            {
                var result = method.Invoke(b, arg == null ? null : new[] { arg });
                if (result is IEnumerator routine)
                    b.StartCoroutine(routine);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
    }

    public static class Time
    {
        internal static double now;
        public static float time => (float)now;
        public static float deltaTime { get; internal set; }
        public static int frameCount { get; internal set; }
    }
}
