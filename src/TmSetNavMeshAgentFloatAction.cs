/*
 * Behavior-graph action that writes a blackboard float into a NavMeshAgent's speed and succeeds at
 * once; an unassigned agent fails the node.
 */
using System;
using Unity.Behavior;
using UnityEngine;
using UnityEngine.AI;
using Action = Unity.Behavior.Action;
using Unity.Properties;

[Serializable, GeneratePropertyBag]
[NodeDescription(name: "TmSetNavMeshAgentSpeed", story: "Set [NavMeshAgent] speed to: [Speed]", category: "Action", id: "846759c2de4e110400e2e3f4a65aaa62")]
public class TmSetNavMeshAgentFloatAction : Action
{
    [SerializeReference] public BlackboardVariable<NavMeshAgent> NavMeshAgent;
    [SerializeReference] public BlackboardVariable<float> Speed;

    protected override Status OnStart()
    {
        if (NavMeshAgent.Value == null)
        {
            return Status.Failure;
        }
        // There is no range check, so zero or negative values go straight to the agent.
        NavMeshAgent.Value.speed = Speed.Value;
        return Status.Success;
    }
}
