/*
 * A behavior-graph action that walks a resident around the waypoints in its AI settings. OnStart
 * validates the registry and Id, resolves the resident by Go, and caches its movement style,
 * NavMeshAgent and waypoint list before trying to set the first destination. Each OnUpdate retries
 * that destination until it is set; once the agent has arrived, it picks the next index by style
 * and sends the agent on, so the node runs until interrupted. The chosen index and waypoint are
 * mirrored into the CurrentPointIndex and CurrentPoint blackboard variables, and CurrentPoint is
 * cleared on end.
 */
using System;
using System.Collections.Generic;
using Db.AI.Residents;
using Game.AI.Extensions;
using Game.Characters.Interfaces;
using Unity.Properties;
using UnityEngine;
using UnityEngine.AI;
using Unity.Behavior;
using ModestTree;
using Action = Unity.Behavior.Action;

namespace Game.AI.Behaviors.Actions
{
    [Serializable, GeneratePropertyBag]
    [NodeDescription(name: "PatrolPoints",
        story:
        "Resident with ID: [Id] patrol waypoints. [ResidentsRegistry] / [CurrentPoint] / [CurrentPointIndex]",
        category: "TM/Act/",
        id: "f4dc9ff198f035c6fa4b7329181640ac")]
    public partial class PatrolPointsAction : Action
    {
        [SerializeReference] public BlackboardVariable<ResidentsRegistry> ResidentsRegistry;
        [SerializeReference] public BlackboardVariable<int> CurrentPointIndex;
        [SerializeReference] public BlackboardVariable<Transform> CurrentPoint;

        [SerializeReference]
        public BlackboardVariable<string> Id;

        [SerializeReference]
        public BlackboardVariable<GameObject> Go;

        private List<Transform> _waypoints;

        private MovementStyleType _style;

        private IResident _residentController;
        private NavMeshAgent _navMeshAgent;
        /// <summary>
        /// This stays false until SetDestination has actually been issued, which lets OnUpdate
        /// retry when the agent was off the NavMesh at start.
        /// </summary>
        private bool _destinationSet;

        protected override Status OnStart()
        {
            if (!ResidentsRegistry.CheckVar(nameof(ResidentsRegistry)))
            {
                return Status.Failure;
            }

            if (!Id.CheckVar(nameof(Id)))
            {
                return Status.Failure;
            }

            _residentController =
                ResidentsRegistry.Value.GetResidentById(Go.Value);

            AResidentAIData settings = _residentController.GetSettings();
            _style = settings.movementStyle;
            _navMeshAgent = _residentController.NavMeshAgent;
            _waypoints = settings.waypoints;

            _navMeshAgent.isStopped = false;
            _destinationSet = false;

            TryMoveToCurrentPoint();

            return Status.Running;
        }

        private void TryMoveToCurrentPoint()
        {
            if (_navMeshAgent == null)
            {
                return;
            }

            if (!_navMeshAgent.TryEnsureOnNavMesh())
            {
                return;
            }

            var pointIndex = CurrentPointIndex.Value;
            // An out-of-range index, such as -1 or a stale value for a shorter list, is replaced
            // by a random valid one for this move, while the blackboard index itself is left
            // unchanged.
            if (pointIndex < 0 || pointIndex >= _waypoints.Count)
            {
                pointIndex = UnityEngine.Random.Range(0, _waypoints.Count);
            }
            _navMeshAgent.SetDestination(_waypoints[pointIndex].position);
            CurrentPoint.Value = _waypoints[pointIndex];
            _destinationSet = true;
        }

        protected override Status OnUpdate()
        {
            // A Static style fails the node on its first update.
            if (_style == MovementStyleType.Static)
            {
                Log.Error(
                    "Movement style is static. Not implemented yet. Check resident settings");
                return Status.Failure;
            }

            if (_navMeshAgent == null)
            {
                return Status.Failure;
            }

            if (!_destinationSet)
            {
                TryMoveToCurrentPoint();
            }

            if (!_navMeshAgent.TryEnsureOnNavMesh())
            {
                return Status.Running;
            }

            if (!_navMeshAgent.pathPending)
            {
                // Arrival is judged only after the path has been computed, since remainingDistance
                // is not meaningful while pathPending is true.
                if (_navMeshAgent.remainingDistance <= _navMeshAgent.stoppingDistance)
                {
                    MoveToNextPoint();

                    return Status.Running;
                }
            }

            return Status.Running;
        }

        private void MoveToNextPoint()
        {
            switch (_style)
            {
                case MovementStyleType.Random:
                    int newIndex;

                    // Random may pick the same index again, in which case the agent is sent to the
                    // point it is already standing at.
                    newIndex = UnityEngine.Random.Range(0, _waypoints.Count);
                    CurrentPointIndex.Value = newIndex;
                    break;
                case MovementStyleType.Sequential:
                    // Sequential order wraps around: with 4 waypoints, index 3 becomes 0.
                    CurrentPointIndex.Value = (CurrentPointIndex.Value + 1) % _waypoints.Count;

                    break;
                case MovementStyleType.Static:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            _destinationSet = false;
            TryMoveToCurrentPoint();
        }

        protected override void OnEnd()
        {
            CurrentPoint.Value = null;
        }
    }
}
