/*
 * Moves the CharacterController once per frame. Input times the walk, crouch or sprint speed gives
 * a target local velocity, and the planar velocity moves toward it at the acceleration or
 * deceleration rate. The result is turned to world space, combined with the gravity-integrated
 * vertical velocity, and passed to one Move call.
 */
using Core.FPC.Data;
using UnityEngine;

namespace Core.FPC.Commands
{
    public sealed class MoveCommand : IFpcCommand
    {
        private readonly FpcDataHelper _dataHelper;
        
        public MoveCommand(FpcDataHelper dataHelper)
        {
            _dataHelper = dataHelper;
        }
        
        public void Execute()
        {
            var controller = _dataHelper.Controller;
            var desiredVelocity = _dataHelper.TargetVelocity;
            // Only input longer than 1 is normalized, so the diagonal (1,0,1) becomes about
            // (0.71,0,0.71), while shorter input keeps its length.
            if (desiredVelocity.sqrMagnitude > 1f) desiredVelocity.Normalize();

            bool grounded = controller.isGrounded;
            _dataHelper.IsGrounded = grounded;

            // Only a negative velocity is replaced, so a jump impulse set earlier this frame
            // survives.
            if (grounded && _dataHelper.VerticalVelocity < 0f)
                _dataHelper.VerticalVelocity = -2f; // стабильный «прилип к земле» (RB-like)

            float baseSpeed = _dataHelper.BaseWalkSpeed;
            if (_dataHelper.IsCrouched) baseSpeed *= _dataHelper.CrouchData.speedReduction;
            // Sprint replaces the crouch-reduced speed entirely, except during the sprint cooldown
            // that SprintCommand sets.
            float targetSpeed = (_dataHelper.IsSprinting && !_dataHelper.IsSprintCooldown)
                ? _dataHelper.SprintData.sprintSpeed
                : baseSpeed;

            Vector3 desiredLocalVelocity = desiredVelocity * targetSpeed;

            float deltaTime = Time.deltaTime;
            float accel = Mathf.Max(0f, _dataHelper.MovementData.acceleration);
            float decel = Mathf.Max(0f, _dataHelper.MovementData.deceleration);

            // With both rates zero the velocity snaps straight to the target.
            if (accel == 0f && decel == 0f)
            {
                _dataHelper.LocalPlanarVelocity = desiredLocalVelocity;
            }
            else
            {
                bool useAccel = desiredLocalVelocity.sqrMagnitude > _dataHelper.LocalPlanarVelocity.sqrMagnitude;
                // Deceleration applies when stopping or slowing down, and acceleration when
                // speeding up; from rest toward 5 with acceleration 25 and dt 0.02, the speed
                // grows by 0.5 this frame.
                float rate = (desiredLocalVelocity.sqrMagnitude < 0.0001f || !useAccel) ? decel : accel;
                _dataHelper.LocalPlanarVelocity = Vector3.MoveTowards(_dataHelper.LocalPlanarVelocity, desiredLocalVelocity, rate * deltaTime);
            }

            Vector3 planarVelocity = _dataHelper.Transform.TransformDirection(_dataHelper.LocalPlanarVelocity);

            // вертикальная часть и фактическое перемещение
            _dataHelper.VerticalVelocity += Physics.gravity.y * Time.deltaTime;

            var rawVelocity = planarVelocity + Vector3.up * _dataHelper.VerticalVelocity;
            controller.Move(rawVelocity * Time.deltaTime);
            
            // обновляем состояние «грунтованности» через контроллер
            _dataHelper.IsGrounded = controller.isGrounded;
        }
    }
}
