// Engine stand-in: replaces UnityEngine's coroutine scheduling (Coroutine, YieldInstruction, WaitForSeconds) for running the game's scripts outside the engine.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    /// <summary>A running routine: a stack of enumerators (a yielded IEnumerator runs nested) and what it waits on.</summary>
    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal int yieldFrame;
        internal double yieldTime;
        internal bool done;
    }

    /// <summary>
    /// Routines run at once up to their first yield, then resume after the frame's Updates: on null or a
    /// number the next frame, on WaitForSeconds when that much game time has passed, on WWW when its
    /// request is done, on a Coroutine when it has finished. A destroyed owner stops its routines.
    /// </summary>
    static class Coroutines
    {
        static readonly List<Coroutine> running = new List<Coroutine>();

        public static Coroutine Start(MonoBehaviour owner, IEnumerator routine, string name)
        {
            if (routine == null) return null;
            var c = new Coroutine { owner = owner, methodName = name };
            c.stack.Push(routine);
            running.Add(c);
            Step(c);
            return c;
        }

        public static void Stop(MonoBehaviour owner, string name)
        {
            foreach (var c in running)
                if (ReferenceEquals(c.owner, owner) && (name == null || c.methodName == name)) c.done = true;
        }

        /// <summary>Resumes every routine that is ready; routines started during this pass wait for their next frame.</summary>
        public static void Pump()
        {
            foreach (var c in running.ToArray())
            {
                if (c.done) continue;
                if (c.owner.destroyed) { c.done = true; continue; }
                if (Ready(c)) Step(c);
            }
            running.RemoveAll(c => c.done);
        }

        static bool Ready(Coroutine c)
        {
            switch (c.waitingOn)
            {
                case WaitForSeconds w: return Time.time - c.yieldTime >= w.seconds - 1e-5 && Time.frameCount > c.yieldFrame;
                case WWW www: return www.isDone;
                case Coroutine other: return other.done;
                default: return Time.frameCount > c.yieldFrame;
            }
        }

        static void Step(Coroutine c)
        {
            while (!c.done)
            {
                if (c.stack.Count == 0) { c.done = true; return; }
                var top = c.stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Runtime.ReportException(e, c.owner, "coroutine " + (c.methodName ?? top.GetType().Name)); c.done = true; return; }
                if (!moved) { c.stack.Pop(); continue; }
                var y = top.Current;
                if (y is IEnumerator nested) { c.stack.Push(nested); continue; }
                c.waitingOn = y;
                c.yieldFrame = Time.frameCount;
                c.yieldTime = Time.time;
                return;
            }
        }
    }
}
