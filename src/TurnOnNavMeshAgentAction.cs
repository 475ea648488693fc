/*
 * Behavior-graph action that enables the NavMeshAgent of a resident looked up in a
 * ResidentsRegistry, succeeding in the same tick.
 */
using System;
using Game;
using Game.AI.Extensions;
using Unity.Behavior;
using Unity.Properties;
using UnityEngine;
using Action = Unity.Behavior.Action;

[Serializable, GeneratePropertyBag]
[NodeDescription(name: "TurnOnNavMeshAgent", 
                 story: "Turn on NavMeshAgent [ResidentsRegistry] [Id]", description: "", 
                 category: "Action", 
                 id: "57e02c666f38296457b10e248e2fc52b")]
public class TurnOnNavMeshAgentAction : Action
{
    [SerializeReference] public BlackboardVariable<ResidentsRegistry> ResidentsRegistry;
    [SerializeReference] public BlackboardVariable<string> Id;
    [SerializeReference] public BlackboardVariable<GameObject> Go;

    protected override Status OnStart()
    {
        // Both the registry and Id variables must pass CheckVar, or the node fails before any
        // lookup.
        if (!ResidentsRegistry.CheckVar(nameof(ResidentsRegistry)) ||
            !Id.CheckVar(nameof(Id)))
        {
            return Status.Failure;
        }
        // The key passed to GetResidentById is the Go variable's value.
        ResidentsRegistry.Value.GetResidentById(Go.Value).NavMeshAgent.enabled = true;
        return Status.Success;
    }
}
