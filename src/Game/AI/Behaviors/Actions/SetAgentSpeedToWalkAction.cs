/*
 * Behavior-graph action that puts a resident back to walking speed in one tick. After checking the
 * registry and Id variables it finds the resident by the Go game object and sets its base speed to
 * the plain settings speed, returning Success.
 */
using Game.AI.Extensions;
using Game.Characters.Interfaces;
using ModestTree;
using Unity.Behavior;
using UnityEngine;
using Action = Unity.Behavior.Action;
using Object = UnityEngine.Object;

namespace Game.AI.Behaviors.Actions
{
    [System.Serializable]
    [Unity.Properties.GeneratePropertyBag]
    [NodeDescription(name: "SetAgentSpeedToWalk", story: "Set resident speed to WALK. ID: [Id] / Registry: [ResidentsRegistry]", category: "TM/Act/", id: "9c70c34787d3c9b0170aeac19bb1a0c9")]
    public class SetAgentSpeedToWalkAction : Action
    {
        [SerializeReference] public BlackboardVariable<ResidentsRegistry> ResidentsRegistry;
        [SerializeReference] public BlackboardVariable<string> Id;
        [SerializeReference] public BlackboardVariable<GameObject> Go;
        protected override Status OnStart()
        {
            if (!ResidentsRegistry.CheckVar(nameof(ResidentsRegistry)) || !Id.CheckVar(nameof(Id)))
            {
                return Status.Failure;
            }
            var residentController = ResidentsRegistry.Value.GetResidentById(Go.Value);
            var settings = residentController.GetSettings();
            // speedMultiplier is left out here, and that is the only difference from the running
            // node's speed.
            var speed = settings.speed;
            residentController.SetBaseSpeed(speed: speed);
            return Status.Success;
        }
    }
}
