// Stand-in for UnityEngine.Component and UnityEngine.Behaviour (UnityEngine.CoreModule).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject _gameObject;
        internal bool _awoken;

        public GameObject gameObject => _gameObject;

        public Transform transform => _gameObject?.transform;

        public bool CompareTag(string tag) => _gameObject.CompareTag(tag);

        public Component GetComponent(Type type) => _gameObject.GetComponent(type);

        public T GetComponent<T>() => _gameObject.GetComponent<T>();

        public bool TryGetComponent<T>(out T component) => _gameObject.TryGetComponent(out component);

        public T[] GetComponents<T>() => _gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => _gameObject.GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => _gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => _gameObject.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => _gameObject.GetComponentsInChildren(includeInactive, results);

        public T GetComponentInParent<T>() => _gameObject.GetComponentInParent<T>(false);

        // Hooks for other stand-ins in this assembly (physics, AI ...): called when the component wakes and when it is destroyed.
        internal virtual void EngineAwake()
        {
        }

        internal virtual void EngineDestroy()
        {
        }
    }

    public class Behaviour : Component
    {
        internal bool _enabled = true;
        internal bool _enableCalled;

        public bool enabled
        {
            get => _enabled;
            set
            {
                if (_enabled == value)
                {
                    return;
                }
                _enabled = value;
                if (_awoken && !_destroyed && _gameObject != null && _gameObject.IsLive)
                {
                    if (value)
                    {
                        Lifecycle.Enable(this);
                    }
                    else
                    {
                        Lifecycle.Disable(this);
                    }
                }
            }
        }

        public bool isActiveAndEnabled => _enabled && !_destroyed && _gameObject != null && _gameObject.activeInHierarchy;

        /// <summary>
        /// For stand-ins that move on their own (NavMeshAgent, Animator): from this call on,
        /// EngineStep runs once a frame after the MonoBehaviours' Update, while active and enabled.
        /// </summary>
        internal void StepEachFrame()
        {
            EngineLoop.OnUpdate -= Step;
            EngineLoop.OnUpdate += Step;
        }

        internal virtual void EngineStep()
        {
        }

        internal override void EngineDestroy() => EngineLoop.OnUpdate -= Step;

        private void Step()
        {
            if (_destroyed)
            {
                EngineLoop.OnUpdate -= Step;
            }
            else if (isActiveAndEnabled)
            {
                EngineStep();
            }
        }
    }
}
