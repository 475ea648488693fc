/*
 * A behavior-graph action that turns a resident toward its threat target once. OnStart validates
 * the registry and Id, resolves the resident by the Go object, and reads the target's position. It
 * passes that position to the resident's LookAt, then returns Waiting so the node stays unfinished
 * without further updates.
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
    [NodeDescription(name: "LookAtResidentTarget",
        story: "Look at resident target. Resident ID: [Id] . [ResidentsRegistry]",
        category: "TM/Act/", id: "bfdaa4cd8f881806d71a96bf6ba8c96c")]
    public partial class LookAtResidentTargetAction : Action
    {
        [SerializeReference]
        public BlackboardVariable<string> Id;

        [SerializeReference]
        public BlackboardVariable<GameObject> Go;

        [SerializeReference] 
        public BlackboardVariable<ResidentsRegistry> ResidentsRegistry;

        protected override Status OnStart()
        {
            if (!ResidentsRegistry.Value || string.IsNullOrEmpty(Id.Value))
            {
                LogFailure("ResidentsRegistry or Id is null");
                return Status.Failure;
            }

            var residentController =
                ResidentsRegistry.Value.GetResidentById(Go.Value);

            // The position is sampled only at start, so a moving target is not tracked.
            Vector3 targetPos = residentController.GetThreatTargetController().Position;

            residentController.LookAt(targetPos);
            
            return Status.Waiting;
        }
    }
}
