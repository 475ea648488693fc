// Stand-in for Unity.Behavior's built-in nodes (com.unity.behavior): Sequence, Run In Parallel, Repeat,
// Abort If, Wait, Wait Until, Variable Comparison and Set Variable. Names and constructors are the stand-in's, for hosts
// that build graphs in code (see BehaviorGraph.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Unity.Behavior
{
    /// <summary>Runs its children in order until one fails (Failure) or all succeed (Success).</summary>
    [Serializable]
    public class SequenceNode : Composite
    {
        [NonSerialized] private int _index;

        public SequenceNode(params Node[] children) => Children.AddRange(children);

        protected override Status OnStart()
        {
            _index = 0;
            return OnUpdate();
        }

        protected override Status OnUpdate()
        {
            while (_index < Children.Count)
            {
                Status status = TickNode(Children[_index]);
                if (status == Status.Failure)
                {
                    return Status.Failure;
                }
                if (status != Status.Success)
                {
                    return Status.Running;
                }
                _index++;
            }
            return Status.Success;
        }
    }

    public enum ParallelMode
    {
        /// <summary>Ends when all children end: Success unless one failed.</summary>
        Default,
        /// <summary>Ends with the status of the first child that ends.</summary>
        UntilAnyComplete,
        /// <summary>Success when one child succeeds; Failure when all fail.</summary>
        UntilAnySucceed,
        /// <summary>Failure when one child fails; Success when all succeed.</summary>
        UntilAnyFail
    }

    /// <summary>Ticks all its children each frame; ends as its mode says, ending the others.</summary>
    [Serializable]
    public class ParallelNode : Composite
    {
        public ParallelMode Mode;
        [NonSerialized] private Status[] _results;

        public ParallelNode(ParallelMode mode, params Node[] children)
        {
            Mode = mode;
            Children.AddRange(children);
        }

        protected override Status OnStart()
        {
            _results = new Status[Children.Count];
            return OnUpdate();
        }

        protected override Status OnUpdate()
        {
            for (int i = 0; i < Children.Count; i++)
            {
                if (IsDone(_results[i]))
                {
                    continue;
                }
                Status status = TickNode(Children[i]);
                if (!IsDone(status))
                {
                    continue;
                }
                _results[i] = status;
                if (Mode == ParallelMode.UntilAnyComplete ||
                    (Mode == ParallelMode.UntilAnySucceed && status == Status.Success) ||
                    (Mode == ParallelMode.UntilAnyFail && status == Status.Failure))
                {
                    return status;
                }
            }
            if (!_results.All(IsDone))
            {
                return Status.Running;
            }
            return Mode switch
            {
                ParallelMode.UntilAnySucceed => Status.Failure,
                ParallelMode.UntilAnyFail => Status.Success,
                _ => _results.Contains(Status.Failure) ? Status.Failure : Status.Success
            };
        }
    }

    /// <summary>Restarts its child (the next frame) each time it ends: forever, or Count times then Success.</summary>
    [Serializable]
    public class RepeatNode : Modifier
    {
        public int Count;
        [NonSerialized] private int _done;

        public RepeatNode(Node child, int count = -1)
        {
            Child = child;
            Count = count;
        }

        protected override Status OnStart()
        {
            _done = 0;
            return OnUpdate();
        }

        protected override Status OnUpdate()
        {
            if (!IsDone(TickNode(Child)))
            {
                return Status.Running;
            }
            _done++;
            return Count > 0 && _done >= Count ? Status.Success : Status.Running;
        }
    }

    /// <summary>Evaluates a node's conditions: all of them, or any when requireAll is false.</summary>
    internal static class ConditionEvaluator
    {
        internal static bool Evaluate(List<Condition> conditions, bool requireAll) =>
            requireAll ? conditions.All(c => c.IsTrue()) : conditions.Any(c => c.IsTrue());
    }

    /// <summary>Runs its child; on a frame when its conditions hold, ends the child and fails.</summary>
    [Serializable]
    public class AbortIfNode : Modifier
    {
        public List<Condition> Conditions = new List<Condition>();
        public bool RequireAll = true;

        public AbortIfNode(Node child, params Condition[] conditions)
        {
            Child = child;
            Conditions.AddRange(conditions);
        }

        protected override Status OnStart()
        {
            Conditions.ForEach(c => c.OnStart());
            return OnUpdate();
        }

        protected override Status OnUpdate()
        {
            if (ConditionEvaluator.Evaluate(Conditions, RequireAll))
            {
                return Status.Failure;
            }
            Status status = TickNode(Child);
            return IsDone(status) ? status : Status.Running;
        }

        protected override void OnEnd() => Conditions.ForEach(c => c.OnEnd());
    }

    /// <summary>Succeeds once its conditions hold, checking each frame.</summary>
    [Serializable]
    public class WaitUntilNode : Node
    {
        public List<Condition> Conditions = new List<Condition>();
        public bool RequireAll = true;

        public WaitUntilNode(params Condition[] conditions) => Conditions.AddRange(conditions);

        protected override Status OnStart()
        {
            Conditions.ForEach(c => c.OnStart());
            return OnUpdate();
        }

        protected override Status OnUpdate() => ConditionEvaluator.Evaluate(Conditions, RequireAll) ? Status.Success : Status.Running;

        protected override void OnEnd() => Conditions.ForEach(c => c.OnEnd());
    }

    /// <summary>Succeeds after Duration seconds of game time (Time.deltaTime).</summary>
    [Serializable]
    public class WaitNode : Action
    {
        public BlackboardVariable<float> Duration;
        [NonSerialized] private float _elapsed;

        public WaitNode(BlackboardVariable<float> duration) => Duration = duration;

        protected override Status OnStart()
        {
            _elapsed = 0f;
            return Duration.Value <= 0f ? Status.Success : Status.Running;
        }

        protected override Status OnUpdate()
        {
            _elapsed += Time.deltaTime;
            return _elapsed >= Duration.Value ? Status.Success : Status.Running;
        }
    }

    public enum ConditionOperator
    {
        Equal,
        NotEqual,
        Greater,
        Lower,
        GreaterOrEqual
    }

    /// <summary>Compares a blackboard variable (linked by name) with a value.</summary>
    [Serializable]
    public class VariableCondition<T> : Condition
    {
        public BlackboardVariable<T> Variable;
        public BlackboardVariable<T> Comparison;
        public ConditionOperator Operator;

        public VariableCondition(string variableName, T value, ConditionOperator op = ConditionOperator.Equal)
        {
            Variable = BlackboardVariable.Link<T>(variableName);
            Comparison = BlackboardVariable.Local(value);
            Operator = op;
        }

        public override bool IsTrue()
        {
            if (Operator == ConditionOperator.Equal || Operator == ConditionOperator.NotEqual)
            {
                return EqualityComparer<T>.Default.Equals(Variable.Value, Comparison.Value) == (Operator == ConditionOperator.Equal);
            }
            int order = Comparer<T>.Default.Compare(Variable.Value, Comparison.Value);
            return Operator switch
            {
                ConditionOperator.Greater => order > 0,
                ConditionOperator.Lower => order < 0,
                ConditionOperator.GreaterOrEqual => order >= 0,
                _ => order <= 0
            };
        }
    }

    /// <summary>Writes a value to a blackboard variable (linked by name) and succeeds.</summary>
    [Serializable]
    public class SetVariableAction<T> : Action
    {
        public BlackboardVariable<T> Variable;
        public BlackboardVariable<T> Value;

        public SetVariableAction(string variableName, T value)
        {
            Variable = BlackboardVariable.Link<T>(variableName);
            Value = BlackboardVariable.Local(value);
        }

        protected override Status OnStart()
        {
            Variable.Value = Value.Value;
            return Status.Success;
        }
    }
}
