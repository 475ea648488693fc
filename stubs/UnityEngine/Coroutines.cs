// Stand-in for Unity's coroutine scheduler, Coroutine and the yield instructions (UnityEngine.CoreModule).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float _seconds;

        public WaitForSeconds(float seconds) => _seconds = seconds;
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal enum Wait { Frame, Seconds, EndOfFrame, Fixed, Other }

        internal readonly MonoBehaviour _owner;
        internal readonly IEnumerator _routine;
        internal readonly Stack<IEnumerator> _stack = new Stack<IEnumerator>();
        internal Wait _wait;
        internal float _until;
        internal int _yieldFrame;
        internal Coroutine _waitingOn;
        internal bool _done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            _owner = owner;
            _routine = routine;
            _stack.Push(routine);
        }

        // Runs until the next yield. Returns false once finished.
        internal bool Step()
        {
            while (_stack.Count > 0 && !_done)
            {
                IEnumerator top = _stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    _done = true;
                    break;
                }
                if (!moved)
                {
                    _stack.Pop();
                    continue;
                }
                object y = top.Current;
                _yieldFrame = Time.frameCount;
                _waitingOn = null;
                switch (y)
                {
                    case null:
                        _wait = Wait.Frame;
                        return true;
                    case WaitForSeconds ws:
                        _wait = Wait.Seconds;
                        _until = Time.time + ws._seconds;
                        return true;
                    case WaitForEndOfFrame:
                        _wait = Wait.EndOfFrame;
                        return true;
                    case WaitForFixedUpdate:
                        _wait = Wait.Fixed;
                        return true;
                    case Coroutine c:
                        _wait = Wait.Other;
                        _waitingOn = c;
                        if (c._done)
                        {
                            continue;
                        }
                        return true;
                    case IEnumerator nested:
                        _stack.Push(nested);
                        continue;
                    // Any other yielded value, such as an AsyncOperation, resumes after one frame
                    // here, whereas Unity keeps a coroutine that yields an AsyncOperation waiting
                    // until the operation is done.
                    default:
                        _wait = Wait.Frame;
                        return true;
                }
            }
            _done = true;
            return false;
        }

        internal bool Ready(Wait phase)
        {
            switch (_wait)
            {
                case Wait.Frame:
                    return phase == Wait.Frame && _yieldFrame < Time.frameCount;
                case Wait.Seconds:
                    return phase == Wait.Frame && _yieldFrame < Time.frameCount && Time.time >= _until;
                case Wait.Other:
                    return phase == Wait.Frame && (_waitingOn == null || _waitingOn._done);
                default:
                    return phase == _wait;
            }
        }
    }

    internal static class Coroutines
    {
        internal static readonly List<Coroutine> Active = new List<Coroutine>();

        internal static Coroutine Start(MonoBehaviour owner, IEnumerator routine)
        {
            var c = new Coroutine(owner, routine);
            Active.Add(c);
            if (!c.Step())
            {
                Active.Remove(c);
            }
            return c;
        }

        internal static void Stop(Coroutine c)
        {
            if (c != null)
            {
                c._done = true;
                Active.Remove(c);
            }
        }

        internal static void StopAll(MonoBehaviour owner)
        {
            if (Active.Count == 0)
            {
                return;
            }
            foreach (Coroutine c in Active.ToArray())
            {
                if (ReferenceEquals(c._owner, owner))
                {
                    Stop(c);
                }
            }
        }

        internal static void Run(Coroutine.Wait phase)
        {
            foreach (Coroutine c in Active.ToArray())
            {
                if (c._done || !c.Ready(phase))
                {
                    continue;
                }
                if (!c.Step())
                {
                    Active.Remove(c);
                }
            }
        }
    }
}
