/*
 * Behavior-graph action that sends a resident's NavMeshAgent away from its current threat to a
 * shelter point and keeps running until the resident arrives. OnStart gets the resident, its agent
 * and its threat from the registry. It picks the nearest shelter point within Angle degrees of the
 * direction away from the threat, or a random one if none qualifies, writes it to CurrentSafePoint
 * and tries to set the destination. OnUpdate retries the destination until the agent is on the
 * NavMesh, then waits for the path and for arrival, and clears the under-attack flag on Success.
 */
using Db.AI.Areas;
using Db.AI.Areas.Impls;
using Game.AI.Extensions;
using Game.Characters.Interfaces;
using ModestTree;
using System.Collections.Generic;
using System.Linq;
using Unity.Behavior;
using UnityEngine;
using UnityEngine.AI;
using Action = Unity.Behavior.Action;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;
using Vector3 = UnityEngine.Vector3;

namespace Game.AI.Behaviors.Actions
{
    [System.Serializable]
    [Unity.Properties.GeneratePropertyBag]
    [NodeDescription(name: "Run To Closest Safe Point", story: "Resident with ID: [Id] runs to safe point (opposite to threat). Angle: [Angle] . Set [CurrentSafePoint] / [ResidentsRegistry] / [AIAreaData]", category: "TM/Act/", id: "e3066307550da245d41e9364419def03")]
    public class RunToClosestSafePointAction : Action
    {
        [SerializeReference] public BlackboardVariable<ResidentsRegistry> ResidentsRegistry;
        [SerializeReference] public BlackboardVariable<Transform> CurrentSafePoint;
        [SerializeReference] public BlackboardVariable<AIAreaData> AIAreaData;
        [SerializeReference] public BlackboardVariable<float> Angle;
        [SerializeReference] public BlackboardVariable<string> Id;
        [SerializeReference] public BlackboardVariable<GameObject> Go;
        /// <summary>
        /// Chosen target; OnEnd clears it so that the next start recomputes it.
        /// </summary>
        private Transform _closestShelterPoint;
        private IPlayer _threatTarget;
        private NavMeshAgent _navMeshAgent;
        private IResident _residentController;
        /// <summary>
        /// Shelter points of the AI area, read once per start and used by both the angle search and
        /// the random fallback.
        /// </summary>
        private ShelterPointsDataVo areaShelterPoints;
        /// <summary>
        /// Set once SetDestination has been issued; OnStart resets it so that each run issues the
        /// destination again.
        /// </summary>
        private bool _destinationSet;

        protected override Status OnStart()
        {
            if (!ResidentsRegistry.CheckVar(nameof(ResidentsRegistry)) || !AIAreaData.CheckVar(nameof(AIAreaData)))
            {
                return Status.Failure;
            }
            areaShelterPoints = AIAreaData.Value.GetShelterPoints();
            _residentController = ResidentsRegistry.Value.GetResidentById(Go.Value);
            _navMeshAgent = _residentController.NavMeshAgent;
            _threatTarget = _residentController.GetThreatTargetController();
            if (_threatTarget == null)
            {
                Log.Warn(message: "ThreatTarget is null!");
                return Status.Failure;
            }
            _closestShelterPoint = FindClosestShelterPointInOppositeDirection();
            // Unity's bool conversion also treats a destroyed Transform as missing. No point lay
            // inside the angle cone, so any shelter point is taken; Random.Range with ints
            // excludes the upper bound, which gives an index from 0 to Count-1.
            if (!_closestShelterPoint)
            {
                Log.Warn(message: $"ClosestShelterPoint is null! Set random"); 
                var index = UnityEngine.Random.Range(0, areaShelterPoints.points.Count);
                _closestShelterPoint = areaShelterPoints.points[index].transform;
            }
            SetAgentSpeed();
            _destinationSet = false;
            TrySetDestination();
            CurrentSafePoint.Value = _closestShelterPoint;
            return Status.Running;
        }
        
        private void TrySetDestination()
        {
            // Once the destination is issued this returns at once, so OnUpdate can call it every
            // tick and it only acts until it first succeeds.
            if (_destinationSet || _navMeshAgent == null || !_closestShelterPoint)
            {
                return;
            }
            // If the agent can't be placed on the NavMesh yet, _destinationSet stays false and the
            // next OnUpdate tries again.
            if (!_navMeshAgent.TryEnsureOnNavMesh())
            {
                return;
            }
            _navMeshAgent.SetDestination(_closestShelterPoint.position);
            _navMeshAgent.isStopped = false;
            if (_navMeshAgent.hasPath)
            {
                _navMeshAgent.CalculatePath(_navMeshAgent.destination, _navMeshAgent.path);
            }
            _destinationSet = true;
        }
        
        private void SetAgentSpeed()
        {
        }

        protected override Status OnUpdate()
        {
            if (_navMeshAgent == null)
            {
                return Status.Failure;
            }
            TrySetDestination();
            if (!_destinationSet)
            {
                return Status.Running;
            }
            if (!_navMeshAgent.TryEnsureOnNavMesh())
            {
                return Status.Running;
            }
            // Если ждём path – продолжаем выполнять ноду
            if (_navMeshAgent.pathPending)
            {
                return Status.Running;
            }
            // Если агент достиг цели – нода успешна
            if (_navMeshAgent.remainingDistance > _navMeshAgent.stoppingDistance)
            {
                // Arrival means remainingDistance has dropped to stoppingDistance or below; until
                // then the node keeps running.
                return Status.Running;
            }
            // The under-attack flag is cleared only on arrival, not when the node ends any other
            // way.
            _residentController.SetIsUnderAttack(value: false);
            return Status.Success;
        }

        protected override void OnEnd()
        {
            _closestShelterPoint = null;
        }
        
        private Transform FindClosestShelterPointInOppositeDirection()
        {
            var position = _residentController.Position;
            var currentDirection = (_threatTarget.Position - position);
            // Negated unit vector from the resident to the threat, which points straight away from
            // the threat.
            var oppositeDirection = -currentDirection.normalized;
            var points = new List<(Transform Transform, float Distance)>();
            foreach (var point in areaShelterPoints.points)
            {
                var dir = (point.transform.position - position).normalized;
                var angle = Vector3.Angle(oppositeDirection, dir);
                // Points more than Angle degrees off that direction are dropped. With Angle 60, a
                // point 45° off is kept and a point 90° off is skipped.
                if (angle > Angle.Value)
                {
                    continue;
                }
                var distance = Vector3.Distance(position, point.transform.position);
                points.Add((point.transform, distance));
            }
            if (points.Count == 0)
            {
                return null;
            }
            // Among the points kept, the nearest by straight-line distance wins.
            return points
                .OrderBy(p => p.Distance)
                .First().Transform;
        }
    }
}
