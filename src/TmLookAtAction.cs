/*
 * Behavior-graph action that turns an agent toward a target GameObject at a capped angular speed.
 * Each tick recomputes the wanted rotation from the target's current position, so a moving target
 * is tracked. It then either finishes once within AngleThreshold or steps toward the target with
 * RotateTowards. OnStart caches the agent's Transform, which the helpers read, and OnEnd drops it.
 */
using System;
using Unity.Behavior;
using UnityEngine;
using Action = Unity.Behavior.Action;
using NodeDescriptionAttribute = Unity.Behavior.NodeDescriptionAttribute;
using Unity.Properties;

[Serializable, GeneratePropertyBag]
[NodeDescription(
    name: "TmLookAt",
    story: "[Agent] looks at [Target] with [RotationSpeed]",
    description: "Smoothly rotates the Transform to look at the Target.",
    category: "Action/TM/Transform",
    id: "0f5bf8d1881a3baec6edf2fd2612b0f2")]
public class TmLookAtAction : Action
{
    [SerializeReference] public BlackboardVariable<GameObject> Agent;
    [SerializeReference] public BlackboardVariable<GameObject> Target;

    [Tooltip("Rotation speed in degrees per second.")]
    [SerializeReference] public BlackboardVariable<float> RotationSpeed = new BlackboardVariable<float>(90f);

    [Tooltip("Angle threshold in degrees. When the angle between current and target rotation is less than this value, the rotation is considered complete.")]
    [SerializeReference] public BlackboardVariable<float> AngleThreshold = new BlackboardVariable<float>(1f);

    [Tooltip("If true, rotation is limited to Y axis only (horizontal rotation).")]
    [SerializeReference] public BlackboardVariable<bool> LimitToYAxis = new BlackboardVariable<bool>(false);

    private Quaternion m_TargetRotation;
    private Transform m_Transform;

    protected override Status OnStart()
    {
        if (Agent.Value == null || Target.Value == null)
        {
            return Status.Failure;
        }

        m_Transform = Agent.Value.transform;
        if (m_Transform == null)
        {
            return Status.Failure;
        }

        UpdateTargetRotation();

        // If the agent already faces the target within the threshold, the node succeeds at once
        // without touching the rotation; only OnUpdate snaps to the exact target rotation.
        if (IsRotationComplete())
        {
            return Status.Success;
        }

        return Status.Running;
    }

    protected override Status OnUpdate()
    {
        if (Agent.Value == null || Target.Value == null || m_Transform == null)
        {
            return Status.Failure;
        }

        UpdateTargetRotation();

        if (IsRotationComplete())
        {
            m_Transform.rotation = m_TargetRotation;
            return Status.Success;
        }

        // Degrees allowed this frame; for example, 90 degrees per second at 0.02 s per frame gives
        // 1.8 degrees, so a 90-degree turn takes about 50 frames.
        float maxRotationThisFrame = RotationSpeed.Value * Time.deltaTime;
        m_Transform.rotation = Quaternion.RotateTowards(m_Transform.rotation, m_TargetRotation, maxRotationThisFrame);

        return Status.Running;
    }

    protected override void OnEnd()
    {
        m_Transform = null;
    }

    private void UpdateTargetRotation()
    {
        Vector3 targetPosition = Target.Value.transform.position;
        
        if (LimitToYAxis.Value)
        {
            // Moving the target to the agent's own height leaves only a horizontal direction, so
            // the agent never tilts up or down.
            targetPosition.y = m_Transform.position.y;
        }

        Vector3 directionToTarget = (targetPosition - m_Transform.position).normalized;
        
        // Normalized gives a zero vector when agent and target coincide, or, with LimitToYAxis,
        // when the target is straight above or below; keeping the current rotation then avoids
        // LookRotation with a zero direction and makes the completion check pass.
        if (directionToTarget.sqrMagnitude < 0.01f)
        {
            m_TargetRotation = m_Transform.rotation;
            return;
        }

        // Using the agent's own up axis keeps any existing tilt instead of forcing world up.
        m_TargetRotation = Quaternion.LookRotation(directionToTarget, m_Transform.up);
    }

    private bool IsRotationComplete()
    {
        float angleDifference = Quaternion.Angle(m_Transform.rotation, m_TargetRotation);
        return angleDifference <= AngleThreshold.Value;
    }
}
