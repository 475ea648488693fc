// Stand-in for UnityEngine's ParticleSystem (UnityEngine.ParticleSystemModule): keeps its play state
// and main-module values; no particles.
using System.Collections.Generic;

namespace UnityEngine;

public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }

public class ParticleSystem : Component
{
    public bool playOnAwake = true;
    private bool _isPlaying;
    private bool _isPaused;
    private MinMaxCurve _startLifetime = new(5f);

    public MainModule main => new(this);

    public void Play() => Play(true);
    public void Play(bool withChildren) => ForEach(withChildren, p => (p._isPlaying, p._isPaused) = (true, false));
    public void Stop() => Stop(true);
    /// <summary>
    /// stopBehavior is ignored; with no particles there is nothing for StopEmittingAndClear to
    /// clear.
    /// </summary>
    public void Stop(bool withChildren, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting) =>
        ForEach(withChildren, p => (p._isPlaying, p._isPaused) = (false, false));

    private void ForEach(bool withChildren, System.Action<ParticleSystem> action)
    {
        IEnumerable<ParticleSystem> targets = withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };
        foreach (ParticleSystem p in targets)
        {
            action(p);
        }
    }

    internal override void EngineAwake()
    {
        if (playOnAwake)
        {
            _isPlaying = true;
        }
    }

    public struct MinMaxCurve
    {
        public ParticleSystemCurveMode mode;
        public float constant;
        public float constantMin;
        public float constantMax;
        public float curveMultiplier;

        public MinMaxCurve(float constant)
        {
            mode = ParticleSystemCurveMode.Constant;
            this.constant = constant;
            constantMin = 0f;
            constantMax = constant;
            curveMultiplier = 1f;
        }

        public MinMaxCurve(float min, float max)
        {
            mode = ParticleSystemCurveMode.TwoConstants;
            constant = max;
            constantMin = min;
            constantMax = max;
            curveMultiplier = 1f;
        }
    }

    /// <summary>A view on the system's settings: assigning through a copy changes the system, as in Unity.</summary>
    public struct MainModule
    {
        private readonly ParticleSystem _system;

        internal MainModule(ParticleSystem system) => _system = system;

        public MinMaxCurve startLifetime { get => _system._startLifetime; set => _system._startLifetime = value; }
    }
}
