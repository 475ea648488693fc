// Stand-in for DOTween's Tween, Tweener and Sequence (DG.Tweening): values moved over time on the player loop.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public float timeScale = 1f;

        internal float _duration;
        internal float _delay;
        internal float _elapsed;
        internal float _delayElapsed;
        internal int _loops = 1;
        internal LoopType _loopType;
        internal Ease _ease = DOTween.defaultEaseType;
        internal bool _autoKill = true;
        internal bool _playing = true;
        internal bool _active = true;
        internal bool _started;
        internal bool _completed;
        internal bool _nested;
        internal bool _independentUpdate;
        internal UpdateType _updateType;
        internal object _target;
        internal bool _hasLink;
        internal GameObject _linkTarget;
        internal LinkBehaviour _linkBehaviour;
        internal TweenCallback _onComplete;
        internal TweenCallback _onKill;
        internal TweenCallback _onUpdate;

        internal float FullDuration => _loops < 0 ? float.PositiveInfinity : _duration * _loops;

        /// <summary>Captures the start values, the first time the tween is applied.</summary>
        protected abstract void Startup();

        /// <summary>Sets the values at an eased position (0 start, 1 end) after a number of incremental loops.</summary>
        protected abstract void Apply(float eased, int incrementalLoops);

        internal virtual void OnKilled()
        {
        }

        /// <summary>Applies the tween at a time after its delay; true once the last loop is done.</summary>
        internal bool Goto(float time)
        {
            if (!_started)
            {
                _started = true;
                Startup();
            }
            var done = _duration <= 0f || time >= FullDuration;
            int loop;
            float p;
            if (done)
            {
                loop = Math.Max(_loops, 1) - 1;
                p = 1f;
            }
            else
            {
                loop = (int)(time / _duration);
                p = (time - loop * _duration) / _duration;
            }
            var backwards = _loopType == LoopType.Yoyo && loop % 2 == 1;
            var eased = EaseCurves.Evaluate(_ease, backwards ? 1f - p : p);
            Apply(eased, _loopType == LoopType.Incremental ? loop : 0);
            _onUpdate?.Invoke();
            return done;
        }

        /// <summary>Advances by dt seconds (already scaled), delay first.</summary>
        internal void Step(float dt)
        {
            if (_delayElapsed < _delay)
            {
                _delayElapsed += dt;
                if (_delayElapsed < _delay)
                {
                    return;
                }
                dt = _delayElapsed - _delay;
                _delayElapsed = _delay;
            }
            _elapsed += dt;
            if (Goto(_elapsed))
            {
                Finish();
            }
        }

        private void Finish()
        {
            _completed = true;
            _playing = false;
            _onComplete?.Invoke();
            if (_autoKill)
            {
                Kill(false);
            }
        }

        internal void Complete()
        {
            if (!_active || _completed)
            {
                return;
            }
            Goto(_loops < 0 ? _duration : FullDuration);
            Finish();
        }

        internal void Kill(bool complete)
        {
            if (!_active)
            {
                return;
            }
            if (complete)
            {
                Complete();
                if (!_active)
                {
                    return;
                }
            }
            _active = false;
            _playing = false;
            OnKilled();
            _onKill?.Invoke();
        }
    }

    public class Tweener : Tween
    {
        private readonly Action _startup;
        private readonly Action<float> _apply;

        internal Tweener(float duration, Action startup, Action<float> apply)
        {
            _duration = duration;
            _startup = startup;
            _apply = apply;
        }

        /// <summary>A tween from the getter's value at start to end, added to the player loop.</summary>
        internal static Tweener Create<T>(DOGetter<T> getter, DOSetter<T> setter, T end, float duration, Func<T, T, float, T> lerp, object target = null)
        {
            var start = default(T);
            var tweener = new Tweener(duration, () => start = getter(), p => setter(lerp(start, end, p)));
            tweener._target = target;
            TweenManager.Add(tweener);
            return tweener;
        }

        protected override void Startup() => _startup?.Invoke();

        protected override void Apply(float eased, int incrementalLoops) => _apply(eased + incrementalLoops);
    }

    /// <summary>A timeline of nested tweens, intervals and callbacks; its ease (Linear by default) bends the whole timeline.</summary>
    public sealed class Sequence : Tween
    {
        private sealed class Entry
        {
            public float Start;
            public Tween Tween;
            public TweenCallback Callback;
            public bool Done;
        }

        private readonly List<Entry> _entries = new List<Entry>();
        private float _lastInsert;
        private float _lastLocal;

        internal Sequence()
        {
            _ease = Ease.Linear;
        }

        /// <summary>
        /// No check here that the tween is still active or not already in a sequence. DOTween
        /// rejects such a tween with a logged warning and leaves the sequence unchanged.
        /// </summary>
        internal void InsertTween(float at, Tween tween)
        {
            tween._nested = true;
            tween._playing = true;
            if (tween._loops < 0)
            {
                tween._loops = 1;
            }
            _entries.Add(new Entry { Start = at, Tween = tween });
            _lastInsert = at;
            _duration = Math.Max(_duration, at + tween._delay + tween.FullDuration);
        }

        internal void AppendInterval(float interval)
        {
            _lastInsert = _duration;
            _duration += interval;
        }

        internal float LastInsert => _lastInsert;

        protected override void Startup()
        {
        }

        protected override void Apply(float eased, int incrementalLoops)
        {
            var local = Math.Clamp(eased, 0f, 1f) * _duration;
            if (local < _lastLocal)
            {
                foreach (var entry in _entries)
                {
                    entry.Done = false;
                }
            }
            _lastLocal = local;
            for (var i = 0; i < _entries.Count; i++)
            {
                var entry = _entries[i];
                if (entry.Callback != null)
                {
                    if (!entry.Done && local >= entry.Start)
                    {
                        entry.Done = true;
                        entry.Callback();
                    }
                    continue;
                }
                var tween = entry.Tween;
                var rel = local - entry.Start - tween._delay;
                if (!tween._active || (rel < 0f && !tween._started))
                {
                    continue;
                }
                if (tween.Goto(Math.Clamp(rel, 0f, tween.FullDuration)) && !entry.Done)
                {
                    entry.Done = true;
                    tween._completed = true;
                    tween._onComplete?.Invoke();
                }
            }
        }

        internal override void OnKilled()
        {
            foreach (var entry in _entries)
            {
                entry.Tween?.Kill(false);
            }
        }
    }

    /// <summary>Steps the top-level tweens from EngineLoop (OnUpdate for Normal, OnLateUpdate, OnFixedUpdate).</summary>
    internal static class TweenManager
    {
        private static readonly List<Tween> Tweens = new List<Tween>();
        private static readonly Action RunNormal = () => Run(UpdateType.Normal);
        private static readonly Action RunLate = () => Run(UpdateType.Late);
        private static readonly Action RunFixed = () => Run(UpdateType.Fixed);
        private static int _lastFrame;

        public static IEnumerable<Tween> Active
        {
            get
            {
                CheckReset();
                return Tweens.FindAll(t => t._active && !t._nested);
            }
        }

        public static void Add(Tween tween)
        {
            CheckReset();
            EngineLoop.OnUpdate -= RunNormal;
            EngineLoop.OnUpdate += RunNormal;
            EngineLoop.OnLateUpdate -= RunLate;
            EngineLoop.OnLateUpdate += RunLate;
            EngineLoop.OnFixedUpdate -= RunFixed;
            EngineLoop.OnFixedUpdate += RunFixed;
            Tweens.Add(tween);
        }

        // While hooked, RunNormal sees every frame; a lower frame count or skipped frames mean
        // EngineLoop.Reset dropped the hooks: tweens from before are dropped.
        private static void CheckReset()
        {
            // Clear drops the tweens without calling Kill, so their OnKill callbacks never run and
            // IsActive still reports them as active. DOTween has no such frame-gap reset and keeps
            // its tweens until they end or are killed.
            if (Time.frameCount < _lastFrame || Time.frameCount > _lastFrame + 1)
            {
                Tweens.Clear();
            }
            _lastFrame = Time.frameCount;
        }

        private static void Run(UpdateType type)
        {
            _lastFrame = Time.frameCount;
            foreach (var tween in Tweens.ToArray())
            {
                if (!tween._active || tween._nested || tween._updateType != type || KilledByLink(tween) || !tween._playing)
                {
                    continue;
                }
                var dt = type == UpdateType.Fixed ? Time.fixedDeltaTime
                    : tween._independentUpdate ? Time.unscaledDeltaTime : Time.deltaTime;
                try
                {
                    tween.Step(dt * tween.timeScale * DOTween.timeScale);
                }
                catch (Exception e)
                {
                    // As DOTween's safe mode: a failing tween is killed, the others go on.
                    Debug.LogException(e);
                    tween.Kill(false);
                }
            }
            Tweens.RemoveAll(t => !t._active || t._nested);
        }

        /// <summary>Kills tweens whose target or link GameObject is destroyed, or link is disabled under a kill behaviour.</summary>
        private static bool KilledByLink(Tween tween)
        {
            if (tween._target is UnityEngine.Object target && target == null)
            {
                tween.Kill(false);
                return true;
            }
            if (!tween._hasLink)
            {
                return false;
            }
            if (tween._linkTarget == null)
            {
                tween.Kill(false);
                return true;
            }
            if (tween._linkTarget.activeInHierarchy)
            {
                return false;
            }
            switch (tween._linkBehaviour)
            {
                case LinkBehaviour.KillOnDisable:
                    tween.Kill(false);
                    return true;
                case LinkBehaviour.CompleteAndKillOnDisable:
                    tween.Kill(true);
                    return true;
                default:
                    return false;
            }
        }
    }
}
