/*
 * Behavior-graph action that moves an agent to a target GameObject. It uses a NavMeshAgent found
 * in the agent's children when there is one and otherwise writes the Transform directly, while
 * feeding a speed to an optional Animator. Initialize, run from OnStart and OnDeserialize,
 * resolves the goal point, collider radius and components, and overrides the agent's speed and
 * stopping distance; OnEnd restores them. OnUpdate refreshes the goal only when the target moves
 * and succeeds within DistanceThreshold plus that radius.
 */
using System;
using Unity.Behavior;
using Unity.Properties;
using UnityEngine;
using UnityEngine.AI;
using Action = Unity.Behavior.Action;

[Serializable, GeneratePropertyBag]
[NodeDescription(
    name: "TmNavAgentToTargetAction",
    story: "[Agent] navigates to [Target] with Nav Speed",
    description: "Navigates a GameObject towards another GameObject using NavMeshAgent.",
    category: "Action/TM/Navigation",
    id: "b0a05ac2425696fb3c17c1addc0dbd34")]
public class TmNavAgentToTargetAction : Action
{
    [SerializeReference] public BlackboardVariable<GameObject> Agent;
    [SerializeReference] public BlackboardVariable<GameObject> Target;
    /// <summary>
    /// Speed drives direct movement and the animator value; NavAgentSpeed is the value the
    /// NavMeshAgent itself receives.
    /// </summary>
    [SerializeReference] public BlackboardVariable<float> Speed = new BlackboardVariable<float>(1f);
    [SerializeReference] public BlackboardVariable<float> NavAgentSpeed = new BlackboardVariable<float>(1f);

    [SerializeReference] public BlackboardVariable<float> DistanceThreshold = new BlackboardVariable<float>(0.2f);
    [SerializeReference] public BlackboardVariable<string> AnimatorSpeedParam = new BlackboardVariable<string>("SpeedMagnitude");
    [SerializeReference] public BlackboardVariable<bool> SnapToTargetOnSuccess = new BlackboardVariable<bool>(false);
    
    /// <summary>
    /// Within this distance, direct movement scales its speed down in proportion; zero or less
    /// turns slowing off. It has no effect on the NavMeshAgent path.
    /// </summary>
    [SerializeReference] public BlackboardVariable<float> SlowDownDistance = new BlackboardVariable<float>(1f);

    [Tooltip(
        "Defines how the target position is determined for navigation:\n" +
        "- ClosestPointOnAnyCollider: Use the closest point on any collider, including child objects\n" +
        "- ClosestPointOnTargetCollider: Use the closest point on the target's own collider only\n" +
        "- ExactTargetPosition: Use the exact position of the target, ignoring colliders. Default if no collider is found."
    )]
    [SerializeReference] public BlackboardVariable<TargetPositionMode> m_TargetPositionMode = new BlackboardVariable<TargetPositionMode>(TargetPositionMode.ClosestPointOnAnyCollider);

    public enum TargetPositionMode { 
        ClosestPointOnAnyCollider, 
        ClosestPointOnTargetCollider, 
        ExactTargetPosition 
    }


    /// <summary>
    /// Holds values read from the NavMeshAgent before they are overridden. CreateProperty adds them
    /// to the generated property bag, and -1 marks a value as not yet captured, so OnDeserialize
    /// skips restoring it.
    /// </summary>
    [CreateProperty] private float m_OriginalStoppingDistance = -1f;
    [CreateProperty] private float m_OriginalSpeed = -1f;
    
    private NavMeshAgent m_NavMeshAgent;
    private Animator m_Animator;
    private Vector3 m_LastTargetPosition;
    /// <summary>
    /// The goal point actually used, possibly on the target's collider surface; GetDistanceXZ and
    /// snapping both read it.
    /// </summary>
    private Vector3 m_ColliderAdjustedTargetPosition;
    /// <summary>
    /// Half the agent collider's larger horizontal extent, added to the arrival threshold so the
    /// agent's edge, rather than its pivot, counts.
    /// </summary>
    private float m_ColliderOffset;
    private float m_CurrentSpeed; 

    protected override Status OnStart()
    {
        if (Agent.Value == null || Target.Value == null)
        {
            return Status.Failure;
        }

        return Initialize();
    }

    protected override Status OnUpdate()
    {
        if (Agent.Value == null || Target.Value == null)
        {
            return Status.Failure;
        }
        
        // Each axis is compared with Approximately, so tiny float drift does not count as movement
        // and trigger a new path.
        bool hasTargetMoved = !Mathf.Approximately(m_LastTargetPosition.x, Target.Value.transform.position.x)
                           || !Mathf.Approximately(m_LastTargetPosition.y, Target.Value.transform.position.y)
                           || !Mathf.Approximately(m_LastTargetPosition.z, Target.Value.transform.position.z);
        
        if (hasTargetMoved)
        {
            m_LastTargetPosition = Target.Value.transform.position;
            // The closest collider point is taken from the agent's position at this moment and is
            // not refreshed while only the agent moves.
            m_ColliderAdjustedTargetPosition = GetPositionColliderAdjusted();
        }

        var distance = GetDistanceXZ();
        
        if (distance <= DistanceThreshold + m_ColliderOffset)
        {
            // With a NavMeshAgent, success waits until any pending path computation has finished.
            if (m_NavMeshAgent == null || !m_NavMeshAgent.pathPending)
            {
                TrySnapToTargetOnSuccess();
                return Status.Success;
            }
        }

        if (m_NavMeshAgent == null)
        {

            float moveSpeed = Speed.Value;
            
            bool useSlowDown = SlowDownDistance.Value > 0 && distance < SlowDownDistance.Value;
            if (useSlowDown)
            {
                // For example, Speed 2, SlowDownDistance 1 and distance 0.4 give a speed of 0.8;
                // at distance 0.03 the product 0.06 is raised to 0.1, so the agent keeps closing
                // in.
                float speedRatio = distance / SlowDownDistance.Value;

                   moveSpeed =  Mathf.Max(0.1f, Speed.Value * speedRatio); 
                   
            }

            var currentPos = Agent.Value.transform.position;
            
            var direction = m_ColliderAdjustedTargetPosition - currentPos;
            // Movement stays horizontal, matching the horizontal distance check, and the agent
            // faces along the same flattened direction.
            direction.y = 0;
            direction.Normalize();
            
            currentPos += direction * (moveSpeed * Time.deltaTime);
            Agent.Value.transform.position = currentPos;
            Agent.Value.transform.forward = direction;
            
            m_CurrentSpeed = moveSpeed;
        }
        else if (hasTargetMoved)
        {
            // The agent gets a new destination only when the goal has changed; otherwise it keeps
            // following its current path.
            m_NavMeshAgent.SetDestination(m_ColliderAdjustedTargetPosition);
        }

        UpdateAnimatorSpeed();
        return Status.Running;
    }

    protected override void OnEnd()
    {
        // Zero, so the animator parameter no longer reports movement after the node ends.
        UpdateAnimatorSpeed(0f);
        if (m_NavMeshAgent != null)
        {
            // ResetPath is only valid on an agent placed on a NavMesh, hence the guard.
            if (m_NavMeshAgent.isOnNavMesh)
            {
                m_NavMeshAgent.ResetPath();
            }

            // Restore original NavMeshAgent properties at the end of the action
            m_NavMeshAgent.speed = m_OriginalSpeed;
            m_NavMeshAgent.stoppingDistance = m_OriginalStoppingDistance;
        }
        
        m_NavMeshAgent = null;
        m_Animator = null;
    }
    
    protected override void OnDeserialize()
    {
        // After loading, the agent is found again and any captured originals are put back. Warp
        // then re-syncs it to the Transform's position before Initialize captures and overrides
        // the values again; Initialize's status is discarded here.
        m_NavMeshAgent = Agent.Value.GetComponentInChildren<NavMeshAgent>();
        if (m_NavMeshAgent != null)
        {
            if (m_OriginalSpeed >= 0)
            {
                m_NavMeshAgent.speed = m_OriginalSpeed;
            }
            
            if (m_OriginalStoppingDistance >= 0)
            {
                m_NavMeshAgent.stoppingDistance = m_OriginalStoppingDistance;
            }
            m_NavMeshAgent.Warp(Agent.Value.transform.position);
            
        }
        Initialize();
    }

    private Status Initialize()
    {
        // The target position and goal point are set first because GetDistanceXZ below reads the
        // goal point.
        m_LastTargetPosition = Target.Value.transform.position;
        m_ColliderAdjustedTargetPosition = GetPositionColliderAdjusted();
        m_ColliderOffset = 0f;
        var agentCollider = Agent.Value.GetComponentInChildren<Collider>();
        if (agentCollider != null)
        {
            var extents = agentCollider.bounds.extents;
            // For example, an upright capsule of radius 0.3 has x and z extents of 0.3, so with
            // DistanceThreshold 0.2 the agent arrives within 0.5.
            m_ColliderOffset += Mathf.Max(extents.x, extents.z);
        }
        
        // Arriving here returns before the NavMeshAgent is looked up, so its speed and stopping
        // distance are left untouched.
        if (GetDistanceXZ() <= DistanceThreshold + m_ColliderOffset)
        {
            TrySnapToTargetOnSuccess();
            return Status.Success;
        }

        m_NavMeshAgent = Agent.Value.GetComponentInChildren<NavMeshAgent>();
        
        if (m_NavMeshAgent != null)
        {
            if (m_NavMeshAgent.isOnNavMesh)
            {
                m_NavMeshAgent.ResetPath();
            }
            
            m_OriginalSpeed = m_NavMeshAgent.speed;
            m_NavMeshAgent.speed = NavAgentSpeed.Value;
            
            m_OriginalStoppingDistance = m_NavMeshAgent.stoppingDistance;
            // The stopping distance equals the arrival threshold, so the agent halts where
            // OnUpdate reports success.
            m_NavMeshAgent.stoppingDistance = DistanceThreshold + m_ColliderOffset;
            
            m_NavMeshAgent.SetDestination(m_ColliderAdjustedTargetPosition);
        }

        m_Animator = Agent.Value.GetComponentInChildren<Animator>();
        if (m_Animator != null)
        {
            m_Animator.SetFloat(AnimatorSpeedParam.Value, Speed.Value);
        }

        return Status.Running;
    }

    private Vector3 GetPositionColliderAdjusted()
    {
        switch (m_TargetPositionMode.Value)
        {
            case TargetPositionMode.ClosestPointOnAnyCollider:
                // Try to get any enabled collider including those in child objects
                var anyTargetCollider = Target.Value.GetComponentInChildren<Collider>(false);
                // GetComponentInChildren(false) skips inactive GameObjects, and the enabled check
                // also skips a disabled collider. If the agent is inside the collider,
                // ClosestPoint returns the agent's own position.
                if (anyTargetCollider != null && anyTargetCollider.enabled)
                {
                    return anyTargetCollider.ClosestPoint(Agent.Value.transform.position);
                }
                break;
                
            case TargetPositionMode.ClosestPointOnTargetCollider:
                // Only check the target object's own collider (no children)
                var rootTargetCollider = Target.Value.GetComponent<Collider>();
                if (rootTargetCollider != null && rootTargetCollider.enabled)
                {
                    return rootTargetCollider.ClosestPoint(Agent.Value.transform.position);
                }
                break;
                
            case TargetPositionMode.ExactTargetPosition:
                // Explicitly use exact position
                break;
        }
        // Reached by ExactTargetPosition, and by either collider mode when no usable collider is
        // found.
        return Target.Value.transform.position;
    }

    private float GetDistanceXZ()
    {
        // Swapping in the goal's height drops the vertical difference; for example, agent (0, 5,
        // 0) and goal (3, 0, 4) are 5 apart.
        var currentPosition = new Vector3(
            Agent.Value.transform.position.x,
            m_ColliderAdjustedTargetPosition.y,
            Agent.Value.transform.position.z
        );
        return Vector3.Distance(currentPosition, m_ColliderAdjustedTargetPosition);
    }

    private void TrySnapToTargetOnSuccess()
    {
        if (!SnapToTargetOnSuccess.Value || Agent.Value == null)
        {
            return;
        }

        // An active agent on a NavMesh keeps driving the Transform, so instead of moving the
        // Transform it is warped, its path is cleared and its velocity is zeroed.
        if (m_NavMeshAgent != null && m_NavMeshAgent.enabled && m_NavMeshAgent.isOnNavMesh)
        {
            m_NavMeshAgent.Warp(m_ColliderAdjustedTargetPosition);
            m_NavMeshAgent.ResetPath();
            m_NavMeshAgent.velocity = Vector3.zero;
            return;
        }

        Agent.Value.transform.position = m_ColliderAdjustedTargetPosition;
    }

    /// <param name="explicitSpeed">Animator に設定する速度。-1 の場合は NavMeshAgent 使用時は Speed.Value（定数）、直接移動時は m_CurrentSpeed を使用する。</param>
    private void UpdateAnimatorSpeed(float explicitSpeed = -1f)
    {
        if (m_Animator == null)
        {
            return;
        }

        // 明示的に指定された場合はそれを優先
        // 指定がない場合は Hybrid 構成の判定
        float speedToSet = explicitSpeed >= 0f ? explicitSpeed :
                          (m_NavMeshAgent != null ? Speed.Value : m_CurrentSpeed);
        m_Animator.SetFloat(AnimatorSpeedParam.Value, speedToSet);
    }
}
