/*
 * Behavior graph action that moves Agent away from the object tagged "Player". OnStart finds the
 * player and picks a flee point, then Initialize derives a reach radius from the agent's collider
 * and sets up its Animator and NavMeshAgent. OnUpdate drives the NavMeshAgent when it is usable
 * and otherwise moves the transform directly. It returns Success once the agent is within reach on
 * the XZ plane. OnEnd zeroes the animator parameter and restores the stopping distance.
 */
using System;
using Game.AI.Extensions;
using Unity.Behavior;
using Unity.Properties;
using UnityEngine;
using UnityEngine.AI;
using Action = Unity.Behavior.Action;

namespace Game.AI.Behaviors.Actions
{
    [Serializable, GeneratePropertyBag]
    [NodeDescription(
        name: "TmPanicAction",
        description: "[Agent] panics and runs away from [Player]",
        category: "Action/TM/Navigation",
        id: "a1b2c3d4e5f6g7h8i9j0k1l2m3n4o5p6")]
    public class TmPanicAction : Action
    {
        [SerializeReference] public BlackboardVariable<GameObject> Agent;
        [SerializeReference] public BlackboardVariable<float> Speed = new(1f);
        [SerializeReference] public BlackboardVariable<float> DistanceThreshold = new(0.2f);
        [SerializeReference] public BlackboardVariable<float> PanicDistance = new(3f);
        /// <summary>
        /// Side angles tried after the straight-away direction. With 10, the search tries 10, 20 …
        /// 90 degrees on each side, up to nine pairs.
        /// </summary>
        [SerializeReference] public BlackboardVariable<float> AngleStep = new(10f);
        /// <summary>
        /// ~0 sets every bit, so by default any layer can block a flee path.
        /// </summary>
        [SerializeReference] public BlackboardVariable<LayerMask> ObstacleLayerMask = new(~0);
        [SerializeReference] public BlackboardVariable<string> AnimatorSpeedParam = new("MoveMotion");
        /// <summary>
        /// Within this distance the direct-movement fallback scales speed down; a value of 0 or
        /// less disables that.
        /// </summary>
        [SerializeReference] public BlackboardVariable<float> SlowDownDistance = new(1f);

        private NavMeshAgent _navMeshAgent;
        private Animator _animator;
        private float _previousStoppingDistance;
        /// <summary>
        /// The chosen flee point. [CreateProperty] puts it in the generated property bag, and
        /// OnDeserialize rebuilds the derived fields from it.
        /// </summary>
        [CreateProperty] private Vector3 _targetPosition;
        private Vector3 _colliderAdjustedTargetPosition;
        private float _colliderOffset;
        private GameObject _playerObject;

        protected override Status OnStart()
        {
            _playerObject = GameObject.FindWithTag("Player");
            if (_playerObject == null)
            {
                Debug.LogError("[TmPanicAction] Player could not be found");
                return Status.Failure;
            }

            if (Agent.Value == null)
            {
                return Status.Failure;
            }

            // Finding no reachable flee point counts as Success, so the graph moves on without
            // moving the agent.
            var panicPoint = FindPanicPoint();
            if (panicPoint == null)
            {
                return Status.Success;
            }

            _targetPosition = panicPoint.Value;
            return Initialize();
        }

        private Vector3? FindPanicPoint()
        {
            var agentPosition = Agent.Value.transform.position;
            var playerPosition = _playerObject.transform.position;

            // The direction is flattened to the horizontal plane, so fleeing points straight away
            // from the player whatever the height difference.
            var directionFromPlayer = agentPosition - playerPosition;
            directionFromPlayer.y = 0;
            directionFromPlayer.Normalize();

            var directPanicDirection = directionFromPlayer;
            var directPanicTarget = agentPosition + directPanicDirection * PanicDistance;

            // The straight-away direction wins when the ray to the raw target is clear and that
            // target snaps to the NavMesh.
            if (IsPathClear(agentPosition, directPanicTarget))
            {
                var navMeshPoint = FindPointOnNavMesh(directPanicTarget);
                if (navMeshPoint != null)
                {
                    return navMeshPoint.Value;
                }
            }

            for (float angle = AngleStep; angle <= 90f; angle += AngleStep)
            {
                var leftDirection = Quaternion.Euler(0, -angle, 0) * directPanicDirection;
                var rightDirection = Quaternion.Euler(0, angle, 0) * directPanicDirection;

                var leftTarget = agentPosition + leftDirection * PanicDistance;
                var rightTarget = agentPosition + rightDirection * PanicDistance;

                // Unlike the direct case, side candidates are snapped to the NavMesh first and the
                // ray is tested to the snapped point. Left is checked before right at each angle.
                var leftNavMeshPoint = FindPointOnNavMesh(leftTarget);
                var rightNavMeshPoint = FindPointOnNavMesh(rightTarget);

                if (leftNavMeshPoint != null)
                {
                    if (IsPathClear(agentPosition, leftNavMeshPoint.Value))
                    {
                        return leftNavMeshPoint.Value;
                    }
                }

                if (rightNavMeshPoint != null)
                {
                    if (IsPathClear(agentPosition, rightNavMeshPoint.Value))
                    {
                        return rightNavMeshPoint.Value;
                    }
                }
            }

            return null;
        }

        private bool IsPathClear(Vector3 from, Vector3 to)
        {
            var direction = to - from;
            var distance = direction.magnitude;
            direction.Normalize();

            // Any collider on ObstacleLayerMask between the two points blocks the path. The ray
            // length equals their distance, so hits beyond the target are ignored.
            if (Physics.Raycast(from, direction, out _, distance, ObstacleLayerMask.Value))
            {
                return false;
            }

            return true;
        }

        private Vector3? FindPointOnNavMesh(Vector3 targetPosition)
        {
            // Tries the nearest NavMesh point within 2 units, then the closest NavMesh edge. The
            // result is null only when both queries fail.
            if (NavMesh.SamplePosition(targetPosition, out var hit, 2f, NavMesh.AllAreas))
            {
                return hit.position;
            }

            if (NavMesh.FindClosestEdge(targetPosition, out hit, NavMesh.AllAreas))
            {
                return hit.position;
            }

            return null;
        }

        protected override Status OnUpdate()
        {
            if (Agent.Value == null)
            {
                return Status.Failure;
            }

            var distance = GetDistanceXZ();
            // Example: DistanceThreshold 0.2 and collider extents of 0.3 by 0.5 give an offset of
            // 0.5, so arrival is at 0.7 units.
            if (distance <= DistanceThreshold + _colliderOffset)
            {
                return Status.Success;
            }

            // The manual branch below also runs when a NavMeshAgent exists but TryEnsureOnNavMesh
            // returns false.
            if (_navMeshAgent != null && _navMeshAgent.TryEnsureOnNavMesh())
            {
                _navMeshAgent.SetDestination(_colliderAdjustedTargetPosition);

                if (IsNavigationComplete(_navMeshAgent))
                {
                    return Status.Success;
                }
            }
            else
            {
                var currentSpeed = Speed.Value;

                // Example: Speed 2, SlowDownDistance 1 and distance 0.25 give a factor of 0.25 and
                // a speed of 0.5. The 0.1 floor keeps the speed above zero right near the target.
                if (SlowDownDistance > 0 && distance < SlowDownDistance)
                {
                    var speedFactor = distance / SlowDownDistance;
                    currentSpeed = Mathf.Max(0.1f, Speed.Value * speedFactor);
                }

                var position = Agent.Value.transform.position;
                var direction = _colliderAdjustedTargetPosition - position;
                direction.y = 0;
                direction.Normalize();
                position += direction * (currentSpeed * Time.deltaTime);
                Agent.Value.transform.position = position;
                Agent.Value.transform.forward = direction;
            }

            return Status.Running;
        }

        private bool IsNavigationComplete(NavMeshAgent agent)
        {
            // pathPending is checked first so that a path still being computed is not taken as
            // arrival.
            return agent != null &&
                   agent.TryEnsureOnNavMesh() &&
                   !agent.pathPending &&
                   agent.remainingDistance <= agent.stoppingDistance;
        }

        protected override void OnEnd()
        {
            if (_animator != null)
            {
                _animator.SetFloat(AnimatorSpeedParam, 0);
            }

            if (_navMeshAgent != null)
            {
                if (_navMeshAgent.isOnNavMesh)
                {
                    _navMeshAgent.ResetPath();
                }

                _navMeshAgent.stoppingDistance = _previousStoppingDistance;
            }

            _navMeshAgent = null;
            _animator = null;
            _playerObject = null;
        }

        protected override void OnDeserialize()
        {
            Initialize();
        }

        private Status Initialize()
        {
            // The adjusted target is a plain copy; the collider is accounted for through
            // _colliderOffset instead.
            _colliderAdjustedTargetPosition = _targetPosition;
            _colliderOffset = 0f;

            var collider = Agent.Value.GetComponentInChildren<Collider>();
            if (collider != null)
            {
                var bounds = collider.bounds.extents;
                // Uses the larger horizontal extent of the first child collider found, so wider
                // agents stop farther from the point.
                _colliderOffset += Mathf.Max(bounds.x, bounds.z);
            }

            // If the agent is already within reach, this returns Success before the Animator and
            // NavMeshAgent are cached, so OnEnd then has nothing to reset.
            if (GetDistanceXZ() <= DistanceThreshold + _colliderOffset)
            {
                return Status.Success;
            }

            _animator = Agent.Value.GetComponentInChildren<Animator>();
            if (_animator != null)
            {
                _animator.SetFloat(AnimatorSpeedParam, Speed.Value);
            }

            _navMeshAgent = Agent.Value.GetComponentInChildren<NavMeshAgent>();
            if (_navMeshAgent != null)
            {
                if (_navMeshAgent.isOnNavMesh)
                {
                    _navMeshAgent.ResetPath();
                }

                _navMeshAgent.speed = Speed.Value;

                _previousStoppingDistance = _navMeshAgent.stoppingDistance;

                // Matches the Success radius used in OnUpdate, so NavMeshAgent arrival and the
                // distance check agree.
                _navMeshAgent.stoppingDistance = DistanceThreshold + _colliderOffset;

                if (_navMeshAgent.TryEnsureOnNavMesh())
                {
                    _navMeshAgent.SetDestination(_colliderAdjustedTargetPosition);
                }
            }

            return Status.Running;
        }

        private float GetDistanceXZ()
        {
            // The agent's height is replaced by the target's, so only XZ distance counts. For
            // example, an agent at (0,5,0) and a target at (3,0,4) are 5 apart.
            return Vector3.Distance(
                new Vector3(Agent.Value.transform.position.x, _colliderAdjustedTargetPosition.y,
                    Agent.Value.transform.position.z),
                _colliderAdjustedTargetPosition);
        }
    }
}
