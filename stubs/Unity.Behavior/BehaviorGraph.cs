// Stand-in for Unity.Behavior's BehaviorGraph (com.unity.behavior): a graph asset, its blackboard and the run
// of its node tree. In Unity it is authored in the editor; here a host builds it in code.
//
// Host API (stand-in only):
//   var graph = new BehaviorGraph(root: new SequenceNode(nodeA, nodeB))     // root restarts when it ends
//       .AddVariable<float>("Speed", 3f)                                    // declares blackboard variables
//       .AddSelfVariable("Go");                                             // a GameObject variable = the agent's own
//   graph.RepeatRoot = false;                                               // run the root once (default: repeat)
//   agent.Graph = graph;                                                    // agent: BehaviorGraphAgent
//   agent.SetVariableValue("Speed", 5f); agent.BlackboardReference.AddVariable("Late", 1);
// Composites and helpers (Composites.cs): SequenceNode(params Node[]), ParallelNode(ParallelMode, params Node[]),
//   RepeatNode(Node child, int count = -1), AbortIfNode(Node child, params Condition[]),
//   WaitUntilNode(params Condition[]), WaitNode(BlackboardVariable<float>),
//   VariableCondition<T>(string name, T value, ConditionOperator op = Equal), SetVariableAction<T>(string name, T value).
// Linking: each agent runs its own copy of the graph's tree and blackboard (made when the agent wakes, or when
//   its blackboard is first asked for). Every BlackboardVariable field of every node and condition (public or
//   private, single or in an array/list) is pointed at the blackboard variable of its Name, or of the field's
//   name when Name is empty, so the nodes and the game's code share one variable object. A field set with
//   BlackboardVariable.Link<T>("Other") links to "Other"; one set with BlackboardVariable.Local(value) stays the
//   node's own. A field with no match keeps its value (a null one gets a fresh variable). A GameObject field
//   may link to a Component variable and the reverse (it reads and writes through). The blackboard always has
//   "Self", the agent's GameObject. Node.GameObject and Condition.GameObject are the agent's GameObject.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Unity.Behavior
{
    public class BehaviorGraph : ScriptableObject
    {
        public const string SelfVariableName = "Self";

        public Node Root;

        /// <summary>Stand-in: restart the root the frame after it ends (Unity's On Start "Repeat").</summary>
        public bool RepeatRoot = true;

        public Blackboard Blackboard = new Blackboard();

        private readonly List<string> _selfNames = new List<string> { SelfVariableName };

        [NonSerialized] private BlackboardReference _reference;
        [NonSerialized] private int _state; // 0 not started, 1 running, 2 ended

        public BehaviorGraph()
        {
        }

        public BehaviorGraph(Node root)
        {
            Root = root;
        }

        public BlackboardReference BlackboardReference => _reference ??= new BlackboardReference(Blackboard, Relink);

        public bool IsRunning => _state == 1;

        internal bool IsStarted => _state != 0;

        internal BehaviorGraphAgent Owner { get; private set; }

        public BehaviorGraph AddVariable<T>(string name, T value = default)
        {
            Blackboard.Variables.RemoveAll(v => v.Name == name);
            Blackboard.Variables.Add(new BlackboardVariable<T>(value) { Name = name });
            return this;
        }

        /// <summary>Declares a GameObject variable that each agent fills with its own GameObject.</summary>
        public BehaviorGraph AddSelfVariable(string name = SelfVariableName)
        {
            if (!_selfNames.Contains(name))
            {
                _selfNames.Add(name);
            }
            return this;
        }

        internal BehaviorGraph CreateInstance(BehaviorGraphAgent owner)
        {
            var instance = new BehaviorGraph { RepeatRoot = RepeatRoot, Owner = owner, name = name };
            instance._selfNames.AddRange(_selfNames);
            foreach (BlackboardVariable variable in Blackboard.Variables)
            {
                instance.Blackboard.Variables.Add(variable.Duplicate());
            }
            foreach (string selfName in _selfNames)
            {
                instance.BlackboardReference.AddVariable(selfName, owner.gameObject);
            }
            instance.Root = Root == null ? null : (Node)GraphParts.Clone(Root);
            instance.Relink();
            return instance;
        }

        internal void Relink()
        {
            if (Root != null)
            {
                GraphParts.Link(Root, Blackboard, Owner != null ? Owner.gameObject : null);
            }
        }

        internal void Begin()
        {
            _state = 1;
            Root?.Execute();
            CheckEnded();
        }

        internal void Tick()
        {
            if (_state != 1)
            {
                return;
            }
            if (Root != null && (Root.IsActive || RepeatRoot))
            {
                Root.Execute();
            }
            CheckEnded();
        }

        private void CheckEnded()
        {
            if (Root == null || (!Root.IsActive && !RepeatRoot))
            {
                _state = 2;
            }
        }

        internal void End()
        {
            Root?.Abort();
            _state = 0;
        }
    }
}
