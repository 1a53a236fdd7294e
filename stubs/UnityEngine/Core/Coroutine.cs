// Stand-in for Unity: coroutines and the things they wait on (YieldInstruction, WaitForSeconds, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float seconds;
        public WaitForSecondsRealtime(float time) { seconds = time; }
    }

    // A scene load; done once the scene has been activated.
    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;
        public bool isDone { get; internal set; }
        /// <summary>
        /// Progress starts at 0.9 here and isDone is set from outside. Unity's progress climbs from
        /// 0 while the scene loads and reaches 1 when done.
        /// </summary>
        public float progress { get; internal set; } = 0.9f;
        public bool allowSceneActivation { get; set; } = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object wait;
        int waitFrame;
        double deadline;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            stack.Clear();
        }

        // Whether what the routine last yielded is over (null and unknown values: the next frame).
        internal bool Ready()
        {
            switch (wait)
            {
                case Coroutine c: return c.done;
                case AsyncOperation op: return op.isDone;
                case WaitForSeconds _: return Time.frameCount > waitFrame && Time.timeD >= deadline - 1e-6;
                case WaitForSecondsRealtime _: return Time.frameCount > waitFrame && Time.realtimeD >= deadline - 1e-6;
                default: return Time.frameCount > waitFrame;
            }
        }

        // Runs the routine until its next yield; a yielded IEnumerator runs nested at once.
        internal void Advance()
        {
            wait = null;
            while (!done)
            {
                if (owner.isDestroyed) { Stop(); break; }
                var top = stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Engine.LogException(e, owner, "coroutine");
                    Stop();
                    break;
                }
                if (done) break;
                if (!more)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                var y = top.Current;
                if (y is IEnumerator inner)
                {
                    stack.Push(inner);
                    continue;
                }
                wait = y;
                waitFrame = Time.frameCount;
                if (y is WaitForSeconds ws) deadline = Time.timeD + ws.seconds;
                else if (y is WaitForSecondsRealtime wr) deadline = Time.realtimeD + wr.seconds;
                return;
            }
            Engine.WakeWaiters(this);
        }
    }
}
