/*
 * Behavior-graph action that validates its blackboard variables, looks up a resident in the
 * registry and calls JumpInShelterPoint with the current safe point, all within OnStart.
 */
using System;

using UnityEngine;

using Unity.Behavior;

using Unity.Properties;

using Game;

using Game.AI;

using Game.AI.Extensions;

using Action = Unity.Behavior.Action;



[Serializable, GeneratePropertyBag]

[NodeDescription(name: "JumpInShelterPoint", story: "Jump in shelter point. [ResidentsRegistry] [Id] [CurrentSafePoint]", category: "Action", id: "4f17fed1574066794946d0cca64e589c")]

public partial class JumpInShelterPointAction : Action

{

    [SerializeReference] public BlackboardVariable<ResidentsRegistry> ResidentsRegistry;

    [SerializeReference] public BlackboardVariable<string> Id;

    [SerializeReference] public BlackboardVariable<GameObject> Go;

    [SerializeReference] public BlackboardVariable<Transform> CurrentSafePoint;



    protected override Status OnStart()

    {

        // Only these three variables go through CheckVar, and any failing check fails the node.
        if (

            !ResidentsRegistry.CheckVar(nameof(ResidentsRegistry)) ||

            !Id.CheckVar(nameof(Id)) ||

            !CurrentSafePoint.CheckVar(nameof(CurrentSafePoint)))

        {

            return Status.Failure;

        }

        // The lookup key is Go.Value; Id passes through CheckVar but is not used further here.
        var residentAI = ResidentsRegistry.Value.GetResidentById(Go.Value);

        residentAI.JumpInShelterPoint(CurrentSafePoint.Value);

        // With no OnUpdate override, the node finishes in the same tick it starts.
        return Status.Success;

    }

}
