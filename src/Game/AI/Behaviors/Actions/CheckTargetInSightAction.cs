/*
 * A behavior-graph action that scans the resident's view cone for a threat and records it as the
 * resident's threat target. OnStart validates ThreatTag and the registry, resolves the resident by
 * Go and caches its AI settings. Each OnUpdate overlaps a sphere of the configured detection
 * radius on a single physics layer. It keeps colliders that carry the threat tag and whose
 * direction lies within half the detection angle of the resident's forward, then stores the first
 * match's PlayerView Uid through SetThreatTargetId. OnEnd drops the cached references and clears
 * the collider buffer.
 */
using System;
using ModestTree;
using Game.AI.Extensions;
using Game.Characters.Interfaces;
using Game.Characters.Player;
using Unity.Properties;
using UnityEngine;
using Unity.Behavior;
using Action = Unity.Behavior.Action;

namespace Game.AI.Behaviors.Actions
{
    [Serializable, GeneratePropertyBag]
    [NodeDescription(name: "CheckTargetInSight",
        story:
        "Resident with ID: [Id] search threat by [ThreatTag] in sight. [ResidentsRegistry] ",
        category: "TM/Act/", id: "0b36b6d4a94c16ec437e387ca8a73e00")]
    public partial class CheckTargetInSightAction : Action
    {
        [SerializeReference] public BlackboardVariable<string> ThreatTag;
        [SerializeReference] public BlackboardVariable<ResidentsRegistry> ResidentsRegistry;

        [SerializeReference]
        public BlackboardVariable<string> Id;

        [SerializeReference]
        public BlackboardVariable<GameObject> Go;

        /// <summary>
        /// This is a fixed buffer for the non-allocating overlap, so at most 10 colliders are
        /// examined per tick and any others in range are ignored.
        /// </summary>
        private Collider[] _overlapResults = new Collider[10];

        private IResident _residentController;

        private Db.AI.Residents.AResidentAIData _data;

        /// <summary>
        /// Only bit 19 is set, so the overlap reports colliders on layer 19 alone.
        /// </summary>
        private const int PlayerLayerMask = 1 << 19;

        protected override Status OnStart()
        {
            if (string.IsNullOrEmpty(ThreatTag.Value) || !ResidentsRegistry.Value)
            {
                LogFailure("ThreatTag or ResidentsRegistry is null or empty");
                return Status.Failure;
            }

            _residentController =
                ResidentsRegistry.Value.GetResidentById(Go.Value);

            _data = _residentController.GetSettings();

            return Status.Running;
        }

        protected override Status OnUpdate()
        {
            if (_residentController == null)
            {
                return Status.Failure;
            }

            // Despite the name, this is the resident's own position, the centre of the scan
            // sphere.
            var playerPosition = _residentController.Position;
            var residentForward = _residentController.Forward;
            var detectionAngle = _data.detectionArea.detectionAngle;
            var detectionRadius = _data.detectionArea.detectionRadius;

            var overlapResultsCount = Physics.OverlapSphereNonAlloc(playerPosition, detectionRadius, _overlapResults,
                PlayerLayerMask);

            for (var i = 0; i < overlapResultsCount; i++)
            {
                var obj = _overlapResults[i];

                if (obj.gameObject.CompareTag(ThreatTag.Value))
                {
                    Vector3 directionToTarget =
                        (obj.transform.position - playerPosition)
                        .normalized;

                    // detectionAngle is the full cone width, so it is halved: with 90 degrees, a
                    // target 40 degrees off forward passes and one at 50 degrees is skipped.
                    if (!(Vector3.Angle(residentForward, directionToTarget) <=
                        detectionAngle * 0.5f))
                    {
                        continue;
                    }

                    var player = obj.gameObject.GetComponent<PlayerView>();
                    if (!player)
                    {
                        Log.Error(
                            $"Object {obj.name} has no PlayerView component but has tag {ThreatTag.Value}");

                        return Status.Failure;
                    }

                    _residentController.SetThreatTargetId(player.Uid);

                    return Status.Success;
                }
            }

            return Status.Running;
        }

        protected override void OnEnd()
        {
            _residentController = null;
            _data = null;

            Array.Clear(_overlapResults, 0, _overlapResults.Length);
        }
    }
}
