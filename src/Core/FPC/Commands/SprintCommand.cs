using Core.FPC.Data;
using UnityEngine;

namespace Core.FPC.Commands
{
    /// <summary>
    /// Drains sprintRemaining while the player sprints and moves; when it runs out the cooldown
    /// starts, and once the cooldown is over it refills at the same rate.
    /// </summary>
    public sealed class SprintCommand : IFpcCommand
    {
        private readonly FpcDataHelper _dataHelper;

        public SprintCommand(FpcDataHelper dataHelper)
        {
            _dataHelper = dataHelper;
        }

        public void Execute()
        {
            var sprintData = _dataHelper.SprintData;
            float deltaTime = Time.deltaTime;

            if (_dataHelper.IsSprintCooldown)
            {
                sprintData.sprintCooldownRemaining -= deltaTime;
                if (sprintData.sprintCooldownRemaining <= 0f)
                {
                    sprintData.sprintCooldownRemaining = 0f;
                    _dataHelper.IsSprintCooldown = false;
                }
            }

            // Holding the sprint key counts as sprinting only while moving and out of cooldown.
            bool isMoving = _dataHelper.TargetVelocity.sqrMagnitude > 0.001f;
            _dataHelper.IsSprinting = _dataHelper.IsSprinting && isMoving && !_dataHelper.IsSprintCooldown;

            if (_dataHelper.IsSprinting)
            {
                if (sprintData.unlimitedSprint)
                    return;

                sprintData.sprintRemaining = Mathf.Max(0f, sprintData.sprintRemaining - deltaTime);
                if (sprintData.sprintRemaining <= 0f)
                {
                    _dataHelper.IsSprinting = false;
                    _dataHelper.IsSprintCooldown = true;
                    sprintData.sprintCooldownRemaining = sprintData.sprintCooldownReset;
                }
            }
            else if (!_dataHelper.IsSprintCooldown)
            {
                sprintData.sprintRemaining = Mathf.Min(sprintData.sprintDuration, sprintData.sprintRemaining + deltaTime);
            }
        }
    }
}
