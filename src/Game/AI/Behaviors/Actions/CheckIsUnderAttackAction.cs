/*
 * A behavior-graph action that waits until a resident is under attack. OnStart validates the
 * registry and Id blackboard variables through the CheckVar extension, then resolves the resident
 * by the Go object. OnUpdate polls IsUnderAttack each tick, succeeding once it is true and
 * otherwise running with no timeout.
 */
using System;
using Game.AI.Extensions;
using Game.Characters.Interfaces;
using Unity.Properties;
using UnityEngine;
using Unity.Behavior;
using Action = Unity.Behavior.Action;

namespace Game.AI.Behaviors.Actions
{
    [Serializable, GeneratePropertyBag]
    [NodeDescription(name: "CheckIsUnderAttack",
        story: "Is resident with ID: [Id] under attack. [ResidentsRegistry]", category: "TM/Act/",
        id: "4b6ecb9bae7787883135baeb1db9c478")]
    public partial class CheckIsUnderAttackAction : Action
    {
        [SerializeReference] public BlackboardVariable<ResidentsRegistry> ResidentsRegistry;

        [SerializeReference]
        public BlackboardVariable<string> Id;

        [SerializeReference]
        public BlackboardVariable<GameObject> Go;

        private IResident _resident;

        protected override Status OnStart()
        {
            // Because of short-circuit evaluation, Id is not checked when the registry check
            // already fails.
            if (!ResidentsRegistry.CheckVar(nameof(ResidentsRegistry)) ||
                !Id.CheckVar(nameof(Id)))
            {
                return Status.Failure;
            }

            _resident =
                ResidentsRegistry.Value.GetResidentById(Go.Value);

            return Status.Running;
        }

        protected override Status OnUpdate()
        {
            if (_resident.IsUnderAttack)
            {
                return Status.Success;
            }

            return Status.Running;
        }
    }
}
