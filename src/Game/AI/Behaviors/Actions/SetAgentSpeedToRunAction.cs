/*
 * Behavior-graph action that switches a resident to running speed in one tick. After checking the
 * registry and Id variables it finds the resident by the Go game object and reads its settings. It
 * sets the base speed to speed times speedMultiplier, then returns Success.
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
    [NodeDescription(name: "SetAgentSpeedToRun", story: "Set resident speed to RUN. ID: [Id] / Registry: [ResidentsRegistry]", category: "TM/Act/", id: "bc7fc97fe23e5724701474c6b7ad0e42")]
    public class SetAgentSpeedToRunAction : Action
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
            // For example, speed 3 and speedMultiplier 2 give a base speed of 6, where the walk
            // node would set 3.
            var speed = settings.speed * settings.speedMultiplier;
            residentController.SetBaseSpeed(speed: speed);
            return Status.Success;
        }
    }
}
