/*
 * Behavior graph action that keeps an Animator float parameter in step with the horizontal speed
 * of a resident's NavMeshAgent. OnStart gets the resident from ResidentsRegistry through
 * GetResidentById with Go's value and caches its NavMeshAgent and Animator. OnUpdate always
 * returns Running, so the action stops only when the graph ends it.
 */
using System;
using UnityEngine;
using Unity.Behavior;
using Unity.Properties;
using Action = Unity.Behavior.Action;

namespace Game.AI.Behaviors.Actions
{
    [Serializable, GeneratePropertyBag]
    [NodeDescription(name: "UpdateAnimatorMotionParameter", 
        description: "Set speed to animator [MotionParameterName] for resident with ID: [Id] . [ResidentsRegistry]", 
        category: "TM/Act/", 
        id: "f27bea4a11a4d5ada495095668b5c685")]
    public class UpdateAnimatorMotionParameterAction : Action
    {
        [SerializeReference] public BlackboardVariable<ResidentsRegistry> ResidentsRegistry;
        [SerializeReference] public BlackboardVariable<string> Id;
        [SerializeReference] public BlackboardVariable<GameObject> Go;
        [SerializeReference] public BlackboardVariable<string> MotionParameterName;

        private Characters.Interfaces.IResident _residentController;
        private UnityEngine.AI.NavMeshAgent _navMeshAgent;
        private Animator _animator;
        private UnityEngine.Vector3 _forward;
        private float _previousSpeed;
        private float _baseSpeed;

        protected override Status OnStart()
        {
            // Fails when no registry is set.
            if (!ResidentsRegistry.Value)
            {
                LogFailure("ResidentsRegistry is null", true);
                return Status.Failure;
            }

            _residentController = ResidentsRegistry.Value.GetResidentById(Go.Value);
            _navMeshAgent = _residentController.NavMeshAgent;
            _baseSpeed = _navMeshAgent.speed;
            _previousSpeed = _baseSpeed;
            _animator = _residentController.Animator;
            return Status.Running;
        }

        protected override Status OnUpdate()
        {
            // Vertical velocity is dropped, so rising or falling alone does not count as motion.
            var velocity = new Vector3(_navMeshAgent.velocity.x, 0, _navMeshAgent.velocity.z);
            var currentSpeed = velocity.magnitude;
            // Speeds under 0.01 are written as 0 and reset _previousSpeed, so the next real
            // movement is always written.
            if (currentSpeed < 0.01f)
            {
                _previousSpeed = 0;
                _animator.SetFloat(MotionParameterName.Value, 0);
                return Status.Running;
            }
            
            // Changes smaller than 0.01 skip the write. For example, from 1.000 a reading of 1.005
            // is ignored while 1.02 is set.
            if (Math.Abs(_previousSpeed - currentSpeed) < 0.01f)
            {
                return Status.Running;
            }

            _forward = _residentController.Forward;
            _animator.SetFloat(MotionParameterName.Value, currentSpeed);
            _previousSpeed = currentSpeed;
            return Status.Running;
        }
    }
}
