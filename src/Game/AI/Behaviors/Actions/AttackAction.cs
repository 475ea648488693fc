/*
 * A behavior-graph action that makes a resident attack its current threat target once. On start it
 * resolves the resident controller from the registry by the Go object and asks it for its threat
 * target. If the controller implements IAttacker and a target exists, it issues a single Attack
 * call and returns Waiting. Otherwise it logs and fails.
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
    [NodeDescription(name: "Attack", story: "Resident ID: [Id] attack threat target / [ResidentsRegistry]",
        category: "TM/Act/",
        id: "17b9e95ef66ea8617a0d11be2e6338c9")]
    public partial class AttackAction : Action
    {
        [SerializeReference] public BlackboardVariable<ResidentsRegistry> ResidentsRegistry;

        [SerializeReference]
        public BlackboardVariable<string> Id;

        [SerializeReference]
        public BlackboardVariable<GameObject> Go;

        protected override Status OnStart()
        {
            if (!ResidentsRegistry.Value)
            {
                LogFailure("Resident is null");

                return Status.Failure;
            }

            var residentController =
                ResidentsRegistry.Value.GetResidentById(Go.Value);

            var target = residentController.GetThreatTargetController();

            var attacker = residentController as IAttacker;

            if (attacker != null && target != null)
            {
                attacker.Attack(target);

                // Returning Waiting instead of Success leaves the node unfinished after the one
                // Attack call, and this node issues no further attack.
                return Status.Waiting;
            }

            LogFailure("Resident is not Attacker or Target is null!");

            return Status.Failure;
        }
    }
}
