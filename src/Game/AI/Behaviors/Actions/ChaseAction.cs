/*
 * A behavior-graph action that drives a resident's NavMeshAgent toward its threat target until it
 * arrives. OnStart caches the agent and the target from the registry lookup. OnUpdate sets a new
 * destination only when the target's position has changed since the last tick. It succeeds once no
 * path is pending and the remaining distance is within the agent's stopping distance.
 */
using System;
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
    [NodeDescription(name: "Chase", story: "Resident with ID: [Id] chase target. [ResidentsRegistry]",
        category: "TM/Act/",
        id: "643cedd05f4a905c9f8c1e1444a1fc3d")]
    public partial class ChaseAction : Action
    {
        [SerializeReference] public BlackboardVariable<ResidentsRegistry> ResidentsRegistry;

        [SerializeReference]
        public BlackboardVariable<string> Id;

        [SerializeReference]
        public BlackboardVariable<GameObject> Go;

        private NavMeshAgent _agent;

        /// <summary>
        /// This starts at Vector3.zero, so the first update counts as movement unless the target
        /// sits at the origin.
        /// </summary>
        private Vector3 _lastTargetPosition;
        private IPlayer _target;

        protected override Status OnStart()
        {
            if (!ResidentsRegistry.Value)
            {
                Log.Warn("Resident is null");

                return Status.Failure;
            }

            var residentController =
                ResidentsRegistry.Value.GetResidentById(Go.Value);

            _agent = residentController.NavMeshAgent;
            _target = residentController.GetThreatTargetController();

            return Status.Running;
        }

        protected override Status OnUpdate()
        {
            if (!_agent)
            {
                return Status.Failure;
            }

            // While the agent cannot be placed on the NavMesh, the node keeps running and retries
            // on the next tick instead of failing.
            if (!_agent.TryEnsureOnNavMesh())
            {
                return Status.Running;
            }

            var targetPos = _target.Position;

            // The comparison is per axis with Mathf.Approximately, so tiny float drift in the
            // target position does not trigger a new destination.
            var hasMoved =
                !Mathf.Approximately(_lastTargetPosition.x, targetPos.x) ||
                !Mathf.Approximately(_lastTargetPosition.y, targetPos.y) ||
                !Mathf.Approximately(_lastTargetPosition.z, targetPos.z);

            if (hasMoved)
            {
                _lastTargetPosition = targetPos;
            }

            if (hasMoved)
            {
                _agent.SetDestination(targetPos);
                _agent.isStopped = false;

                if (_agent.hasPath)
                {
                    _agent.CalculatePath(_agent.destination, _agent.path);
                }
            }

            if (!_agent.pathPending)
            {
                if (_agent.remainingDistance <= _agent.stoppingDistance)
                {
                    return Status.Success;
                }
            }

            return Status.Running;
        }
    }
}
