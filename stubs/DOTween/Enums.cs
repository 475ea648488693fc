// Stand-in for DOTween's enums and callback delegates (DG.Tweening), with the ease curves.
using System;

namespace DG.Tweening
{
    public delegate void TweenCallback();

    public delegate void TweenCallback<in T>(T value);

    public delegate T DOGetter<out T>();

    public delegate void DOSetter<in T>(T pNewValue);

    /// <summary>DOTween's numbering; only the curves that are implemented are listed.</summary>
    public enum Ease
    {
        Unset = 0,
        Linear = 1,
        InSine = 2,
        OutSine = 3,
        InOutSine = 4,
        InQuad = 5,
        OutQuad = 6,
        InOutQuad = 7,
        InCubic = 8,
        OutCubic = 9,
        InOutCubic = 10,
        InQuart = 11,
        OutQuart = 12,
        InOutQuart = 13,
        InBack = 26,
        OutBack = 27,
        OutBounce = 30,
    }

    public enum LoopType
    {
        Restart = 0,
        Yoyo = 1,
        Incremental = 2,
    }

    /// <summary>
    /// DOTween also has a Manual update type, which this stub leaves out, so no tween here can be
    /// stepped by hand.
    /// </summary>
    public enum UpdateType
    {
        Normal = 0,
        Late = 1,
        Fixed = 2,
    }

    /// <summary>
    /// DOTween's LinkBehaviour also has pause, play, restart, complete and rewind members, which
    /// this stub lacks. A tween here is only ever killed, or completed and killed.
    /// </summary>
    public enum LinkBehaviour
    {
        KillOnDisable = 5,
        KillOnDestroy = 6,
        CompleteAndKillOnDisable = 8,
    }

    internal static class EaseCurves
    {
        private const float BackS = 1.70158f;

        public static float Evaluate(Ease ease, float t)
        {
            switch (ease)
            {
                case Ease.Linear: return t;
                case Ease.InSine: return 1f - MathF.Cos(t * MathF.PI / 2f);
                case Ease.OutSine: return MathF.Sin(t * MathF.PI / 2f);
                case Ease.InOutSine: return -(MathF.Cos(MathF.PI * t) - 1f) / 2f;
                case Ease.InQuad: return t * t;
                case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - Pow(-2f * t + 2f, 2) / 2f;
                case Ease.InCubic: return t * t * t;
                case Ease.OutCubic: return 1f - Pow(1f - t, 3);
                case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - Pow(-2f * t + 2f, 3) / 2f;
                case Ease.InQuart: return t * t * t * t;
                case Ease.OutQuart: return 1f - Pow(1f - t, 4);
                case Ease.InOutQuart: return t < 0.5f ? 8f * Pow(t, 4) : 1f - Pow(-2f * t + 2f, 4) / 2f;
                case Ease.InBack: return t * t * ((BackS + 1f) * t - BackS);
                case Ease.OutBack: return 1f + (BackS + 1f) * Pow(t - 1f, 3) + BackS * Pow(t - 1f, 2);
                case Ease.OutBounce: return OutBounce(t);
                // Any Ease value without a case above, such as an unlisted DOTween ease given by
                // its number, also lands here and runs as out-quad. DOTween gives each of its
                // eases its own curve.
                default: return 1f - (1f - t) * (1f - t); // OutQuad, DOTween's default ease
            }
        }

        private static float Pow(float x, int n)
        {
            var r = 1f;
            for (var i = 0; i < n; i++)
            {
                r *= x;
            }
            return r;
        }

        private static float OutBounce(float t)
        {
            const float n = 7.5625f;
            const float d = 2.75f;
            if (t < 1f / d)
            {
                return n * t * t;
            }
            if (t < 2f / d)
            {
                t -= 1.5f / d;
                return n * t * t + 0.75f;
            }
            if (t < 2.5f / d)
            {
                t -= 2.25f / d;
                return n * t * t + 0.9375f;
            }
            t -= 2.625f / d;
            return n * t * t + 0.984375f;
        }
    }
}
