// Stand-in for the Unity engine's coroutine types (UnityEngine): Coroutine, YieldInstruction,
// WaitForSeconds (scaled time) and WaitForEndOfFrame; EngineHost steps them each frame.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator routine;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waitingOn;
        internal float resumeTime;
        internal int steppedFrame;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        // Runs the routine up to its next yield.
        internal void Step()
        {
            steppedFrame = EngineHost.frameCount;
            waitingOn = null;
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try { moved = top.MoveNext(); }
                catch (Exception e) { Debug.LogException(e); done = true; return; }
                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0) done = true;
                    continue;
                }
                object current = top.Current;
                if (current is IEnumerator nested) { stack.Push(nested); continue; }
                waitingOn = current;
                if (current is WaitForSeconds w) resumeTime = Time.time + w.seconds;
                return;
            }
        }

        // Whether the routine may go on in the per-frame coroutine step.
        internal bool ReadyInFrame()
        {
            if (waitingOn is WaitForEndOfFrame) return false;
            if (waitingOn is Coroutine c) return c.done;
            if (steppedFrame == EngineHost.frameCount) return false;
            if (waitingOn is WaitForSeconds) return Time.time >= resumeTime;
            // Any other yielded value, an AsyncOperation included, resumes on a later frame in
            // this stub, unlike Unity, which waits until the operation has finished.
            return true;
        }
    }
}
