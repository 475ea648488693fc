// Stand-in for DOTween's static entry points DOTween and DOVirtual (DG.Tweening).

namespace DG.Tweening
{
    public static class DOTween
    {
        public static float timeScale = 1f;

        public static Ease defaultEaseType = Ease.OutQuad;

        public static Tweener To(DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) =>
            Tweener.Create(getter, setter, endValue, duration, (a, b, p) => a + (b - a) * p);

        public static Sequence Sequence()
        {
            var sequence = new Sequence();
            TweenManager.Add(sequence);
            return sequence;
        }

        /// <summary>Kills the running top-level tweens whose target is targetOrId; returns how many.</summary>
        public static int Kill(object targetOrId, bool complete = false)
        {
            var count = 0;
            foreach (var tween in TweenManager.Active)
            {
                if (tween._active && Equals(tween._target, targetOrId))
                {
                    tween.Kill(complete);
                    count++;
                }
            }
            return count;
        }
    }

    public static class DOVirtual
    {
        /// <summary>Tweens a float from from to to, passing each value to onVirtualUpdate.</summary>
        public static Tweener Float(float from, float to, float duration, TweenCallback<float> onVirtualUpdate)
        {
            var value = from;
            return DOTween.To(() => value, x =>
            {
                value = x;
                onVirtualUpdate(x);
            }, to, duration);
        }
    }
}
