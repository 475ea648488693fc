// Stand-in for UnityEngine's Animator, AnimatorStateInfo and RuntimeAnimatorController
// (UnityEngine.AnimationModule): keeps its parameters; there are no clips. Stand-in only, for the host
// to give it what an animator controller would: AddState(trigger, stateName, length) makes setting the
// trigger enter that state for length seconds (normalizedTime runs 0..1), and AddEvent(trigger,
// methodName, delay) calls the named method on every MonoBehaviour of its GameObject delay seconds
// after the trigger is set, as an animation event would.
using System.Collections.Generic;

namespace UnityEngine;

public struct AnimatorStateInfo
{
    internal string _name;
    internal float _normalizedTime;
    internal float _length;

    public bool IsName(string name) => _name == name;
    public float normalizedTime => _normalizedTime;
}

public class Animator : Behaviour
{
    public float speed = 1f;

    private readonly Dictionary<int, float> _floats = new();
    private readonly Dictionary<int, bool> _bools = new();
    // Configuration (not readonly, so clones share it; the values above stay per instance).
    private Dictionary<int, (string state, float length)> _states = new();
    private Dictionary<int, List<(string method, float delay)>> _events = new();
    private readonly List<(string method, float due)> _pending = new();
    private string _state = "";
    private float _stateTime;
    private float _stateLength;
    private float _clock;

    public static int StringToHash(string name)
    {
        // FNV-1a: stable across runs, as Unity's hashes are.
        uint hash = 2166136261;
        foreach (char c in name)
        {
            hash = (hash ^ c) * 16777619;
        }

        return (int)hash;
    }

    public void SetFloat(string name, float value) => _floats[StringToHash(name)] = value;

    public void SetTrigger(string name) => SetTrigger(StringToHash(name));

    public void SetTrigger(int id)
    {
        _bools[id] = true;
        if (_events.TryGetValue(id, out var events))
        {
            foreach ((string method, float delay) in events)
            {
                _pending.Add((method, _clock + delay));
            }
        }

        if (_states.TryGetValue(id, out var state))
        {
            _bools[id] = false;
            Play(state.state);
            _stateLength = state.length;
        }
    }

    public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
    {
        _state = stateName;
        _stateLength = 0f;
        _stateTime = normalizedTime;
    }

    /// <summary>The state entered last (by Play or a trigger given a state); "" before any.</summary>
    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new()
    {
        _name = _state,
        _length = _stateLength,
        _normalizedTime = _stateLength > 0f ? _stateTime / _stateLength : _stateTime
    };

    /// <summary>Stand-in only: setting trigger enters state stateName, which lasts length seconds.</summary>
    public void AddState(string trigger, string stateName, float length) => _states[StringToHash(trigger)] = (stateName, length);

    /// <summary>Stand-in only: setting trigger calls methodName on the GameObject's MonoBehaviours after delaySeconds.</summary>
    public void AddEvent(string trigger, string methodName, float delaySeconds)
    {
        int id = StringToHash(trigger);
        if (!_events.TryGetValue(id, out var list))
        {
            _events[id] = list = new List<(string, float)>();
        }

        list.Add((methodName, delaySeconds));
    }

    internal override void EngineAwake() => StepEachFrame();

    internal override void EngineStep()
    {
        float dt = Time.deltaTime * speed;
        _clock += dt;
        _stateTime += dt;
        for (int i = 0; i < _pending.Count; i++)
        {
            if (_pending[i].due > _clock)
            {
                continue;
            }

            string method = _pending[i].method;
            _pending.RemoveAt(i--);
            foreach (MonoBehaviour mb in GetComponents<MonoBehaviour>())
            {
                if (Lifecycle.FindMethod(mb.GetType(), method, 0) != null)
                {
                    Lifecycle.Call(mb, method);
                }
            }
        }
    }
}
