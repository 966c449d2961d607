// Stand-ins for the engine's coroutine types: Coroutine, the yield instructions and AsyncOperation, run by the Engine loop.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour _owner;
        internal IEnumerator _root;
        internal string _methodName;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal bool _done, _waitEndOfFrame, _resumedAtEndOfFrame;
        internal float _resumeAt, _resumeAtRealtime;
        internal int _resumedFrame;
        internal Coroutine _waitFor;
        internal AsyncOperation _waitOp;

        internal void ClearWait(bool atEndOfFrame)
        {
            _waitEndOfFrame = false; _waitFor = null; _waitOp = null; _resumeAt = _resumeAtRealtime = 0f;
            _resumedFrame = Time.frameCount; _resumedAtEndOfFrame = atEndOfFrame;
        }

        /// <summary>Whether what it waits for has come: a yield never resumes in the frame it was made, but for end of frame.</summary>
        internal bool Ready(bool endOfFrame)
        {
            const float epsilon = 1e-4f;
            if (_waitEndOfFrame) return endOfFrame && (Time.frameCount > _resumedFrame || !_resumedAtEndOfFrame);
            if (endOfFrame || Time.frameCount <= _resumedFrame) return false;
            if (_waitFor != null) return _waitFor._done;
            if (_waitOp != null) return _waitOp.isDone;
            return Time.time + epsilon >= _resumeAt && Time.realtimeSinceStartup + epsilon >= _resumeAtRealtime;
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSeconds(float seconds) { _seconds = seconds; }
    }

    public sealed class WaitForSecondsRealtime : YieldInstruction
    {
        internal readonly float _seconds;
        public WaitForSecondsRealtime(float time) { _seconds = time; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current => null;
        public bool MoveNext() => keepWaiting;
        public virtual void Reset() { }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> _predicate;
        public WaitUntil(Func<bool> predicate) { _predicate = predicate; }
        public override bool keepWaiting => !_predicate();
    }

    public class AsyncOperation : YieldInstruction
    {
        public bool isDone { get; internal set; }
        /// <summary>
        /// This stub reports only 0 or 1; in Unity progress rises step by step while the operation
        /// loads.
        /// </summary>
        public float progress => isDone ? 1f : 0f;
    }
}
