// Stand-in for DOTween's TweenSettingsExtensions, TweenExtensions and shortcut extensions (DG.Tweening, with the Physics module's Rigidbody.DOMove).
using System;
using UnityEngine;

namespace DG.Tweening
{
    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T t, Ease ease) where T : Tween
        {
            t._ease = ease == Ease.Unset ? DOTween.defaultEaseType : ease;
            return t;
        }

        /// <summary>-1 loops forever.</summary>
        public static T SetLoops<T>(this T t, int loops) where T : Tween
        {
            t._loops = loops == 0 ? 1 : loops;
            return t;
        }

        public static T SetLoops<T>(this T t, int loops, LoopType loopType) where T : Tween
        {
            t._loopType = loopType;
            return t.SetLoops(loops);
        }

        public static T SetUpdate<T>(this T t, UpdateType updateType, bool isIndependentUpdate = false) where T : Tween
        {
            t._updateType = updateType;
            t._independentUpdate = isIndependentUpdate;
            return t;
        }

        /// <summary>Kills the tween when the GameObject is destroyed, or as the behaviour says when it is inactive.</summary>
        public static T SetLink<T>(this T t, GameObject gameObject, LinkBehaviour behaviour = LinkBehaviour.KillOnDestroy) where T : Tween
        {
            t._hasLink = true;
            t._linkTarget = gameObject;
            t._linkBehaviour = behaviour;
            return t;
        }

        public static T OnComplete<T>(this T t, TweenCallback action) where T : Tween
        {
            t._onComplete = action;
            return t;
        }

        public static T OnKill<T>(this T t, TweenCallback action) where T : Tween
        {
            t._onKill = action;
            return t;
        }

        /// <summary>Starts together with the last tween or interval added.</summary>
        public static Sequence Join(this Sequence s, Tween t)
        {
            s.InsertTween(s.LastInsert, t);
            return s;
        }

        public static Sequence AppendInterval(this Sequence s, float interval)
        {
            s.AppendInterval(interval);
            return s;
        }
    }

    public static class TweenExtensions
    {
        public static void Kill(this Tween t, bool complete = false) => t?.Kill(complete);

        public static bool IsActive(this Tween t) => t != null && t._active;
    }

    public static class ShortcutExtensions
    {
        private static readonly Func<Vector3, Vector3, float, Vector3> Lerp = (a, b, p) => a + (b - a) * p;

        /// <summary>
        /// The snapping argument is ignored here and in DOLocalMove, the Rigidbody DOMove,
        /// DOPunchPosition and DOJump. DOTween rounds the tweened values to whole numbers when
        /// snapping is true.
        /// </summary>
        public static Tweener DOMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Tweener.Create(() => target.position, x => target.position = x, endValue, duration, Lerp, target);

        public static Tweener DOLocalMove(this Transform target, Vector3 endValue, float duration, bool snapping = false) =>
            Tweener.Create(() => target.localPosition, x => target.localPosition = x, endValue, duration, Lerp, target);

        public static Tweener DOScale(this Transform target, Vector3 endValue, float duration) =>
            Tweener.Create(() => target.localScale, x => target.localScale = x, endValue, duration, Lerp, target);

        public static Tweener DOMove(this Rigidbody target, Vector3 endValue, float duration, bool snapping = false) =>
            Tweener.Create(() => target.position, x => target.MovePosition(x), endValue, duration, Lerp, target);

        /// <summary>
        /// Shakes localPosition toward punch and back about vibrato times a second, each swing smaller
        /// (backward swings scaled by elasticity), ending where it started.
        /// </summary>
        public static Tweener DOPunchPosition(this Transform target, Vector3 punch, float duration, int vibrato = 10, float elasticity = 1f, bool snapping = false)
        {
            var start = Vector3.zero;
            var halfSwings = Math.Max(2, (int)(vibrato * duration));
            elasticity = Math.Clamp(elasticity, 0f, 1f);
            // The motion comes from one sine wave whose size shrinks linearly to zero. DOTween
            // builds its punch from a path of keyframes, so the shape of the shake differs from
            // the library's.
            var tween = new Tweener(duration, () => start = target.localPosition, p =>
            {
                var swing = MathF.Sin(p * halfSwings * MathF.PI);
                if (swing < 0f)
                {
                    swing *= elasticity;
                }
                target.localPosition = start + punch * (swing * (1f - p));
            });
            tween._target = target;
            TweenManager.Add(tween);
            return tween;
        }

        /// <summary>Moves in a line to endValue while hopping numJumps times jumpPower high (out-quad up, in-quad down).</summary>
        public static Sequence DOJump(this Transform target, Vector3 endValue, float jumpPower, int numJumps, float duration, bool snapping = false)
        {
            var jumps = Math.Max(1, numJumps);
            var start = Vector3.zero;
            // One linear tween draws every hop as an out-quad arc up and in-quad down. DOTween's
            // DOJump instead nests separate tweens for the horizontal axes and for the looping
            // vertical hop.
            var jump = new Tweener(duration, () => start = target.position, p =>
            {
                var position = start + (endValue - start) * p;
                var f = p * jumps;
                var within = f - MathF.Floor(f);
                var up = within < 0.5f ? within * 2f : 2f - within * 2f;
                position.y += jumpPower * (1f - (1f - up) * (1f - up));
                target.position = position;
            });
            jump._ease = Ease.Linear;
            jump._target = target;
            var sequence = DOTween.Sequence();
            sequence._target = target;
            sequence.InsertTween(0f, jump);
            return sequence;
        }
    }
}
