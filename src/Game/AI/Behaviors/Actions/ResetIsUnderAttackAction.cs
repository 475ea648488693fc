/*
 * Behavior-graph action that clears a resident's under-attack flag in one tick. It checks the
 * registry and Id variables and returns Failure if either check fails. Otherwise it finds the
 * resident controller through the registry, calls SetIsUnderAttack(false) and returns Success.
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
    [NodeDescription(name: "Reset IsUnderAttack", story: "Set resident with ID: [Id] is not under attack. [ResidentsRegistry]", category: "TM/Act/", id: "136bc28319351a3bc361aa526bed2c0b")]
    public class ResetIsUnderAttackAction : Action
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
            // Id is only checked above; the lookup key is the Go game object.
            var residentController = ResidentsRegistry.Value.GetResidentById(Go.Value);
            residentController.SetIsUnderAttack(false);
            return Status.Success;
        }
    }
}
