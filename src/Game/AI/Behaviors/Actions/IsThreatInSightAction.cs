/*
 * A behavior-graph action that checks, in a single tick, whether any collider with the threat tag
 * lies within a radius and view cone around the agent. It writes the answer to the ThreatDetected
 * blackboard flag and succeeds or fails to match. OnUpdate never returns Running, so the node
 * finishes on its first update.
 */
using System;
using Unity.Properties;
using UnityEngine;
using Unity.Behavior;
using Action = Unity.Behavior.Action;

namespace Game.AI.Behaviors.Actions
{
    [Serializable, GeneratePropertyBag]
    [NodeDescription(name: "IsThreatInSight",
        story: "[ThreatTag] has been detected in sight. Set [ThreatDetected] flag.", category: "TM/Act/",
        id: "90c5eea287db1a8da300163ee4953a60")]
    public partial class IsThreatInSightAction : Action
    {
        [SerializeReference] public BlackboardVariable<GameObject> Agent;
        [SerializeReference] public BlackboardVariable<string> ThreatTag;
        [SerializeReference] public BlackboardVariable<bool> ThreatDetected;
        [SerializeReference] public BlackboardVariable<float> DetectRadius;
        [SerializeReference] public BlackboardVariable<float> DetectAngle;

        protected override Status OnStart()
        {
            return Status.Running;
        }

        protected override Status OnUpdate()
        {
            var agentPosition = Agent.Value.gameObject.transform.position;
            var threatTag = ThreatTag.Value;
            var radius = DetectRadius.Value;
            var angle = DetectAngle.Value;

            // This is the allocating OverlapSphere with no layer mask, so every collider in range
            // is considered whatever its layer.
            var colliders =
                Physics.OverlapSphere(agentPosition, radius);

            var found = false;

            foreach (var col in colliders)
            {
                if (col.CompareTag(threatTag))
                {
                    var directionToTarget = col.transform.position - agentPosition;

                    // DetectAngle is the full cone width: with 60, the target must be within 30
                    // degrees of the agent's forward direction.
                    if (Vector3.Angle(Agent.Value.gameObject.transform.forward, directionToTarget) <=
                        angle / 2f)
                    {
                        found = true;

                        break;
                    }
                }
            }

            ThreatDetected.Value = found;

            return found ? Status.Success : Status.Failure;
        }
    }
}
