/*
 * A behavior-graph action that brakes a resident's NavMeshAgent to a halt. OnStart resolves the
 * resident by Go, reads stopSpeed from its settings and stops the agent. Each OnUpdate lerps the
 * velocity toward zero and succeeds once its magnitude drops below 0.1, snapping it to exactly
 * zero.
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
    [NodeDescription(name: "Quick Stop", story: "Quick stop! [ResidentsRegistry] / ID: [Id]", category: "TM/Act/",
        id: "d1ee411a96532f3d4bc04b144c3609a7")]
    public partial class QuickStopAction : Action
    {
        [SerializeReference] public BlackboardVariable<ResidentsRegistry> ResidentsRegistry;

        [SerializeReference]
        public BlackboardVariable<string> Id;

        [SerializeReference]
        public BlackboardVariable<GameObject> Go;

        private NavMeshAgent _agent;
        private float _stopSpeed;

        protected override Status OnStart()
        {
            if (!ResidentsRegistry.Value)
            {
                LogFailure($"ResidentsRegistry is null");
                return Status.Failure;
            }

            var residentController =
                ResidentsRegistry.Value.GetResidentById(Go.Value);
            
            _stopSpeed = residentController.GetSettings().stopSpeed;

            _agent = residentController.NavMeshAgent;

            _agent.isStopped = true;

            return Status.Running;
        }

        protected override Status OnUpdate()
        {
            // The lerp is scaled by frame time: with stopSpeed 10 at 60 fps the factor is about
            // 0.17, so each frame removes roughly a sixth of the remaining speed, and a factor of
            // 1 or more zeroes it at once.
            _agent.velocity =
                Vector3.Lerp(_agent.velocity, Vector3.zero, _stopSpeed * Time.deltaTime);

            if (_agent.velocity.magnitude < 0.1f)
            {
                _agent.velocity = Vector3.zero;

                return Status.Success;
            }

            return Status.Running;
        }
    }
}
