/*
 * Moves the head-bob joint along a sine wave while the player walks, and eases it back to the rest
 * position FpcDataHelper recorded otherwise; the phase is kept in HeadBobData.timer on the shared
 * config.
 */
using Core.FPC.Data;
using UnityEngine;

namespace Core.FPC.Commands
{
    public sealed class HeadBobCommand : IFpcCommand
    {
        private readonly FpcDataHelper _dataHelper;

        public HeadBobCommand(FpcDataHelper dataHelper)
        {
            _dataHelper = dataHelper;
        }
        
        public void Execute()
        {
            float bobSpeed = _dataHelper.HeadBobData.bobSpeed;
            Vector3 bobAmount = _dataHelper.HeadBobData.bobAmount;
            var joint = _dataHelper.Joint;
            Vector3 jointOriginalPos = _dataHelper.JointOriginalPos;
            
            // The controller sets IsWalking just before this runs, from this frame's input and
            // ground contact.
            if (_dataHelper.IsWalking)
            {
                if (_dataHelper.IsSprinting)
                {
                    // Sprint is checked first, so it wins over crouch; its speed is added to the
                    // bob rate, while crouching scales that rate down instead.
                    _dataHelper.HeadBobData.timer += Time.deltaTime * (bobSpeed + _dataHelper.SprintData.sprintSpeed);
                }
                else if (_dataHelper.IsCrouched)
                {
                    _dataHelper.HeadBobData.timer += Time.deltaTime * (bobSpeed * _dataHelper.CrouchData.speedReduction);
                }
                else
                {
                    _dataHelper.HeadBobData.timer += Time.deltaTime * bobSpeed;
                }

                // All three axes use the same sine value, so the joint swings back and forth along
                // the bobAmount direction.
                _dataHelper.Joint.localPosition = new Vector3(
                    jointOriginalPos.x + Mathf.Sin(_dataHelper.HeadBobData.timer) * bobAmount.x,
                    jointOriginalPos.y + Mathf.Sin(_dataHelper.HeadBobData.timer) * bobAmount.y,
                    jointOriginalPos.z + Mathf.Sin(_dataHelper.HeadBobData.timer) * bobAmount.z);
            }
            else
            {
                // Resetting the timer makes the next walk start at phase zero; the lerp closes a
                // deltaTime*bobSpeed share of the remaining gap each frame instead of snapping
                // back.
                _dataHelper.HeadBobData.timer = 0;
                _dataHelper.Joint.localPosition = new Vector3(
                    Mathf.Lerp(joint.localPosition.x, jointOriginalPos.x, Time.deltaTime * bobSpeed),
                    Mathf.Lerp(joint.localPosition.y, jointOriginalPos.y, Time.deltaTime * bobSpeed),
                    Mathf.Lerp(joint.localPosition.z, jointOriginalPos.z, Time.deltaTime * bobSpeed));
            }
        }
    }
}
