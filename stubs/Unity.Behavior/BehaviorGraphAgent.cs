// Stand-in for Unity.Behavior's BehaviorGraphAgent (com.unity.behavior): the component that runs a behaviour
// graph on its GameObject. On Awake (or the first use of its blackboard) it makes its own copy of the graph
// and links the nodes' variables (see BehaviorGraph.cs); Start begins the graph, Update ticks it each frame
// while the agent is enabled and active. A graph given after Start begins on the next Update.
using System;
using UnityEngine;

namespace Unity.Behavior
{
    public class BehaviorGraphAgent : MonoBehaviour
    {
        [SerializeField] private BehaviorGraph m_Graph;

        [NonSerialized] private BehaviorGraph _instance;
        [NonSerialized] private bool _wantsRun;

        /// <summary>The agent's running copy of the graph once made, else the graph given.</summary>
        public BehaviorGraph Graph
        {
            get => Instance ?? m_Graph;
            set
            {
                if (_instance != null && _instance.Owner == this)
                {
                    _instance.End();
                }
                m_Graph = value;
                _instance = null;
            }
        }

        /// <summary>The blackboard of the agent's graph; null with no graph.</summary>
        public BlackboardReference BlackboardReference => Instance?.BlackboardReference;

        private BehaviorGraph Instance
        {
            get
            {
                if (m_Graph == null)
                {
                    return null;
                }
                if (_instance == null || _instance.Owner != this)
                {
                    Init();
                }
                return _instance;
            }
        }

        /// <summary>Makes a fresh copy of the graph with a fresh blackboard.</summary>
        public void Init()
        {
            _instance = m_Graph == null ? null : m_Graph.CreateInstance(this);
        }

        /// <summary>Begins the graph (also Unity's Start message).</summary>
        public void Start()
        {
            _wantsRun = true;
            BehaviorGraph graph = Instance;
            if (graph != null && !graph.IsRunning)
            {
                graph.Begin();
            }
        }

        public bool SetVariableValue<T>(string variableName, T value) => BlackboardReference?.SetVariableValue(variableName, value) ?? false;

        private void Awake()
        {
            _ = Instance;
        }

        private void Update()
        {
            if (!_wantsRun)
            {
                return;
            }
            BehaviorGraph graph = Instance;
            if (graph == null)
            {
                return;
            }
            if (!graph.IsStarted)
            {
                graph.Begin();
            }
            else
            {
                graph.Tick();
            }
        }
    }
}
