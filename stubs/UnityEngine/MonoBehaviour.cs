// Stand-in for UnityEngine's MonoBehaviour (Unity can't be had here): the message lifecycle (Awake,
// OnEnable, Start, Update, OnDisable, OnDestroy, OnApplicationPause found by name) and coroutines.
using System.Collections;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool awoken, running, started;

        // Brings the messages up to date with the state: Awake when first active in the hierarchy,
        // then OnEnable / OnDisable as "active and enabled" changes. Deactivation stops coroutines.
        internal void Refresh()
        {
            if (destroyed)
                return;
            bool active = owner.activeInHierarchy;
            if (active && !awoken)
            {
                awoken = true;
                EngineHost.Send(this, "Awake");
            }
            bool run = !destroyed && enabledField && owner.activeInHierarchy;
            if (run && !running)
            {
                running = true;
                EngineHost.Send(this, "OnEnable");
            }
            else if (!run && running)
            {
                running = false;
                EngineHost.Send(this, "OnDisable");
            }
            if (!owner.activeInHierarchy)
                StopAllCoroutines();
        }

        internal void Shutdown(bool destroy)
        {
            if (!destroy && running)
            {
                running = false;
                EngineHost.Send(this, "OnDisable");
            }
            StopAllCoroutines();
            if (destroy && awoken)
            {
                awoken = false;
                EngineHost.Send(this, "OnDestroy");
            }
        }

        public Coroutine StartCoroutine(IEnumerator routine) => Coroutine.Start(this, routine, null);

        public Coroutine StartCoroutine(string methodName)
        {
            for (var t = GetType(); t != null; t = t.BaseType)
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (m.Name == methodName && m.GetParameters().Length == 0 && typeof(IEnumerator).IsAssignableFrom(m.ReturnType))
                        return Coroutine.Start(this, (IEnumerator)m.Invoke(this, null), methodName);
            Debug.LogError("Coroutine '" + methodName + "' couldn't be started!");
            return null;
        }

        // By name: only those started by that name.
        public void StopCoroutine(string methodName) => Coroutine.StopWhere(c => ReferenceEquals(c.owner, this) && c.name == methodName);
        public void StopAllCoroutines() => Coroutine.StopWhere(c => ReferenceEquals(c.owner, this));
    }
}
