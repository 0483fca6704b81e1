// Stand-in for UnityEngine's coroutines: Coroutine, YieldInstruction, WaitForSeconds (game time),
// WaitForEndOfFrame, CustomYieldInstruction and AsyncOperation (Unity can't be had here).
using System;
using System.Collections;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    // Everything in the stand-in is synchronous, so an operation is done unless its maker says not.
    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; protected internal set; } = true;
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public void Reset() { }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string name;
        internal IEnumerator routine;
        object wait;
        double until;
        bool done;
        int frame;
        Coroutine nested; // a yielded IEnumerator, run as a coroutine that stops with this one

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (!owner || !owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + ((object)owner == null ? "null" : owner.name) + "' is inactive!");
                return null;
            }
            var c = new Coroutine { owner = owner, routine = routine, name = name };
            EngineHost.coroutines.Add(c);
            c.Step();
            return c;
        }

        void Step()
        {
            frame = Time.frameCount;
            bool more;
            try
            {
                more = routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (!more || done)
            {
                Stop();
                return;
            }
            wait = routine.Current;
            if (wait is WaitForSeconds w)
                until = Time.now + w.seconds;
            else if (wait is IEnumerator e && !(wait is CustomYieldInstruction))
                wait = nested = Start(owner, e, null);
        }

        void Stop()
        {
            done = true;
            nested?.Stop();
        }

        bool Ready()
        {
            switch (wait)
            {
                // Game time here moves in fixed steps, so a WaitForSeconds(0.5) yielded at 60
                // frames a second resumes exactly 30 frames later. In Unity, frame lengths vary
                // and the count does too.
                case WaitForSeconds _: return Time.now >= until - 1e-6;
                case WaitForEndOfFrame _: return false;
                case Coroutine c: return c.done;
                case CustomYieldInstruction y: return !y.keepWaiting;
                case AsyncOperation a: return a.isDone;
                default: return true;
            }
        }

        internal static void StopWhere(Predicate<Coroutine> match)
        {
            foreach (var c in EngineHost.coroutines.ToArray())
                if (!c.done && match(c))
                    c.Stop();
        }

        // Each coroutine steps at most once a frame, in start order; WaitForEndOfFrame ones at the end.
        internal static void RunFrame()
        {
            foreach (var c in EngineHost.coroutines.ToArray())
                if (!c.done && c.frame != Time.frameCount && c.Ready())
                    c.Step();
        }

        internal static void RunEndOfFrame()
        {
            foreach (var c in EngineHost.coroutines.ToArray())
                if (!c.done && c.wait is WaitForEndOfFrame)
                    c.Step();
            EngineHost.coroutines.RemoveAll(c => c.done);
        }
    }
}
