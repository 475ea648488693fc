/*
 * A behavior-graph action node that declares an agent and a list of waypoint objects as blackboard
 * inputs but does no movement work: it reports Running on start and Waiting on every update, and
 * its end hook is empty.
 */
using System;
using System.Collections.Generic;
using Unity.Behavior;
using Unity.Properties;
using UnityEngine;
using Action = Unity.Behavior.Action;

namespace Game.AI.Behaviors.Actions
{
    [Serializable, GeneratePropertyBag]
    [NodeDescription(name: "AIMovement", story: "[Resident] передвигается по [waypoints]", category: "Action",
        id: "496d2d09ce1a9000aa5d1c1e31274254")]
    public partial class AiMovementAction : Action
    {
        [SerializeReference] public BlackboardVariable<GameObject> Agent;
        [SerializeReference] public BlackboardVariable<List<GameObject>> Waypoints;

        protected override Status OnStart()
        {
            return Status.Running;
        }

        protected override Status OnUpdate()
        {
            return Status.Waiting;
        }

        protected override void OnEnd()
        {
        }
    }
}
