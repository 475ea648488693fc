// Stand-in for Unity.Behavior's Blackboard and BlackboardReference (com.unity.behavior): the named variables
// of a graph, read and written by name. Stand-in only: BlackboardReference.AddVariable<T>.
using System;
using System.Collections.Generic;

namespace Unity.Behavior
{
    [Serializable]
    public class Blackboard
    {
        public List<BlackboardVariable> Variables = new List<BlackboardVariable>();

        internal BlackboardVariable Find(string name) => Variables.Find(v => v.Name == name);
    }

    public class BlackboardReference
    {
        private readonly System.Action _onAdded;

        internal BlackboardReference(Blackboard blackboard, System.Action onAdded)
        {
            Blackboard = blackboard;
            _onAdded = onAdded;
        }

        public Blackboard Blackboard { get; }

        /// <summary>True only when a variable of that name has exactly the type T.</summary>
        public bool GetVariable<T>(string name, out BlackboardVariable<T> variable)
        {
            variable = Blackboard.Find(name) as BlackboardVariable<T>;
            return variable != null;
        }

        /// <summary>False when no variable has that name or the value can't be given to its type.</summary>
        public bool SetVariableValue<T>(string name, T value)
        {
            BlackboardVariable variable = Blackboard.Find(name);
            if (variable is BlackboardVariable<T> typed)
            {
                typed.Value = value;
                return true;
            }
            if (variable == null || !BlackboardVariable.TryCast(value, variable.Type, out object v))
            {
                return false;
            }
            variable.ObjectValue = v;
            return true;
        }

        /// <summary>
        /// Stand-in: declares a variable (or sets the value of one of the same type) and links the running
        /// graph's node fields of that name to it.
        /// </summary>
        public BlackboardVariable<T> AddVariable<T>(string name, T value = default)
        {
            if (Blackboard.Find(name) is BlackboardVariable<T> existing)
            {
                existing.Value = value;
                return existing;
            }
            Blackboard.Variables.RemoveAll(v => v.Name == name);
            var variable = new BlackboardVariable<T>(value) { Name = name };
            Blackboard.Variables.Add(variable);
            _onAdded?.Invoke();
            return variable;
        }
    }
}
