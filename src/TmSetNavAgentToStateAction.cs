/*
 * Behavior-graph action that enables or disables the NavMeshAgent found on an agent or its
 * children, finishing in a single tick.
 */
using System;
using Unity.Behavior;
using Unity.Properties;
using UnityEngine;
using Action = Unity.Behavior.Action;
using UnityEngine.AI;

[Serializable, GeneratePropertyBag]
[NodeDescription(name: "TmSetNavAgentToState", story: "Set [Agent] to: [State]", category: "Action", id: "7265df68ebb8ded4db74bae2048f4d1e")]
public class TmSetNavAgentToStateAction : Action
{
    [SerializeReference] public BlackboardVariable<GameObject> Agent;
    [SerializeReference] public BlackboardVariable<bool> State;

    private NavMeshAgent _navMeshAgent;

    protected override Status OnStart()
    {
        if (Agent.Value == null)
        {
            return Status.Failure;
        }
        
        _navMeshAgent = Agent.Value.GetComponentInChildren<NavMeshAgent>();
        
        // With no NavMeshAgent found, the node fails and nothing is changed.
        if (_navMeshAgent == null)
        {
            return Status.Failure;
        }
        
        // The bool blackboard variable is converted to its value implicitly here.
        _navMeshAgent.enabled = State;
        
        return Status.Success;
    }
}
