/*
 * A behavior-graph action that waits for a resident to die. OnStart checks that the registry and
 * Id are set, then resolves the resident controller by the Go object. OnUpdate polls IsDead each
 * tick and succeeds on the first tick it is true; otherwise it keeps running with no timeout.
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
    [NodeDescription(name: "CheckIsDead", story: "Is [ResidentsRegistry] dead? ID: [Id]", category: "TM/Act/",
        id: "c93ca71919f2badaf0590701dbc0b97a")]
    public partial class CheckIsDeadAction : Action
    {
        [SerializeReference] public BlackboardVariable<ResidentsRegistry> ResidentsRegistry;

        [SerializeReference]
        public BlackboardVariable<string> Id;

        [SerializeReference]
        public BlackboardVariable<GameObject> Go;

        private IResident _residentController;

        protected override Status OnStart()
        {
            // Id is only checked for being non-empty here, and the lookup below uses Go, not Id.
            if (!ResidentsRegistry.Value || string.IsNullOrEmpty(Id.Value))
            {
                LogFailure("ResidentsRegistry or Id is null");

                return Status.Failure;
            }

            _residentController =
                ResidentsRegistry.Value.GetResidentById(Go.Value);

            return Status.Running;
        }

        protected override Status OnUpdate()
        {
            if (_residentController.IsDead)
            {
                return Status.Success;
            }

            return Status.Running;
        }
    }
}
