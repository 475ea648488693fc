// Stand-in for UnityEngine's Animator, AnimatorStateInfo and RuntimeAnimatorController
// (UnityEngine.AnimationModule): keeps its parameters; there are no clips. Stand-in only, for the host
// to give it what an animator controller would: AddState(trigger, stateName, length) makes setting the
// trigger enter that state for length seconds (normalizedTime runs 0..1), and AddEvent(trigger,
// methodName, delay) calls the named method on every MonoBehaviour of its GameObject delay seconds
// after the trigger is set, as an animation event would.
using System.Collections.Generic;

namespace UnityEngine;

public class RuntimeAnimatorController : Object
{
}

public struct AnimatorStateInfo
{
    internal string _name;
    internal float _normalizedTime;
    internal float _length;

    public bool IsName(string name) => _name == name;
    public int shortNameHash => Animator.StringToHash(_name ?? "");
    public int fullPathHash => Animator.StringToHash("Base Layer." + _name);
    public float normalizedTime => _normalizedTime;
    public float length => _length;
    public float speed => 1f;
    public bool loop => false;
}

public class Animator : Behaviour
{
    public RuntimeAnimatorController runtimeAnimatorController;
    public float speed = 1f;
    public bool applyRootMotion;

    private readonly Dictionary<int, float> _floats = new();
    private readonly Dictionary<int, int> _ints = new();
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

    public bool hasBoundPlayables => runtimeAnimatorController != null;

    public void SetFloat(string name, float value) => _floats[StringToHash(name)] = value;
    public void SetFloat(int id, float value) => _floats[id] = value;
    public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
    public float GetFloat(string name) => GetFloat(StringToHash(name));
    public float GetFloat(int id) => _floats.GetValueOrDefault(id);
    public void SetInteger(string name, int value) => _ints[StringToHash(name)] = value;
    public void SetInteger(int id, int value) => _ints[id] = value;
    public int GetInteger(string name) => GetInteger(StringToHash(name));
    public int GetInteger(int id) => _ints.GetValueOrDefault(id);
    public void SetBool(string name, bool value) => _bools[StringToHash(name)] = value;
    public void SetBool(int id, bool value) => _bools[id] = value;

    /// <summary>A bool parameter, or whether a trigger is set and not yet used.</summary>
    public bool GetBool(string name) => GetBool(StringToHash(name));
    public bool GetBool(int id) => _bools.GetValueOrDefault(id);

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

    public void ResetTrigger(string name) => ResetTrigger(StringToHash(name));
    public void ResetTrigger(int id) => _bools[id] = false;

    public void Play(string stateName, int layer = -1, float normalizedTime = 0f)
    {
        _state = stateName;
        _stateLength = 0f;
        _stateTime = normalizedTime;
    }

    public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = 0f) =>
        Play(stateName, layer, normalizedTimeOffset);

    public void CrossFadeInFixedTime(string stateName, float fixedTransitionDuration, int layer = -1) => Play(stateName, layer);

    /// <summary>The state entered last (by Play or a trigger given a state); "" before any.</summary>
    public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => new()
    {
        _name = _state,
        _length = _stateLength,
        _normalizedTime = _stateLength > 0f ? _stateTime / _stateLength : _stateTime
    };

    public bool IsInTransition(int layerIndex) => false;

    public void Rebind()
    {
        _floats.Clear();
        _ints.Clear();
        _bools.Clear();
        _pending.Clear();
        _state = "";
        _stateTime = 0f;
        _stateLength = 0f;
    }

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

    internal override void EngineAwake()
    {
        EngineLoop.OnUpdate -= Step;
        EngineLoop.OnUpdate += Step;
    }

    internal override void EngineDestroy() => EngineLoop.OnUpdate -= Step;

    private void Step()
    {
        if (_destroyed)
        {
            EngineLoop.OnUpdate -= Step;
            return;
        }

        if (!isActiveAndEnabled)
        {
            return;
        }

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
