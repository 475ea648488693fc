/*
 * A behavior-graph action that waits until a resident is within a given distance of its threat
 * target. OnStart resolves the resident by Go and caches the target returned by
 * GetThreatTargetController. OnUpdate measures the straight-line distance each tick and succeeds
 * when it is at most Distance.
 */
using System;
using Game.AI.Extensions;
using Game.Characters.Interfaces;
using Unity.Properties;
using UnityEngine;
using UnityEngine.AI;
using Unity.Behavior;
using Action = Unity.Behavior.Action;

namespace Game.AI.Behaviors.Actions
{
    [Serializable, GeneratePropertyBag]
    [NodeDescription(name: "IsTargetReached",
        story: "Is target in attack range? [ResidentsRegistry] / ID: [Id] . [Distance]",
        category: "TM/Act/", id: "a19c4fa0debdeeb5a625f084c9f15265")]
    public partial class IsTargetReachedAction : Action
    {
        [SerializeReference] public BlackboardVariable<ResidentsRegistry> ResidentsRegistry;
        
        [SerializeReference]
        public BlackboardVariable<string> Id;

        [SerializeReference]
        public BlackboardVariable<GameObject> Go;

        [SerializeReference] public BlackboardVariable<float> Distance;

        private IPlayer _target;

        private IResident _resident;

        protected override Status OnStart()
        {
            if (!ResidentsRegistry.Value)
            {
                LogFailure("ResidentsRegistry is null");
                return Status.Failure;
            }

            _resident =
                ResidentsRegistry.Value.GetResidentById(Go.Value);

            // The target is captured once, so a threat target that changes later is not seen until
            // the node restarts.
            _target = _resident.GetThreatTargetController();

            return Status.Running;
        }

        protected override Status OnUpdate()
        {
            // This is straight-line distance, not path length: a target 3 units away behind a wall
            // passes a Distance of 4.
            var distance = Vector3.Distance(_resident.Position, _target.Position);

            if (distance <= Distance.Value)
            {
                return Status.Success;
            }

            return Status.Running;
        }
    }
}
