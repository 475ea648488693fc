/*
 * Toggles the CharacterController between its original size and a crouched size, using the height
 * and center FpcDataHelper captured at construction, and flips the shared IsCrouched flag on each
 * call.
 */
using Core.FPC.Data;
using UnityEngine;

namespace Core.FPC.Commands
{
    public sealed class CrouchCommand : IFpcCommand
    {
        private readonly FpcDataHelper _dataHelper;

        public CrouchCommand(FpcDataHelper dataHelper)
        {
            _dataHelper = dataHelper;
        }
        
        public void Execute()
        {
            var controller = _dataHelper.Controller;
            float originalHeight = _dataHelper.OriginalControllerHeight;
            Vector3 originalCenter = _dataHelper.OriginalControllerCenter;

            if (_dataHelper.IsCrouched)
            {
                controller.height = originalHeight;
                controller.center = originalCenter;
                _dataHelper.IsCrouched = false;
            }
            else
            {
                // The crouched height is a fraction of the original, with a floor of 0.1; original
                // 2 with crouchHeight 0.5 gives 1.
                float targetHeight = Mathf.Max(0.1f, originalHeight * _dataHelper.CrouchData.crouchHeight);
                controller.height = targetHeight;

                float heightDelta = originalHeight - targetHeight;
                // Lowering the center by half the lost height keeps the capsule's bottom fixed:
                // center 0 and height 2 become center -0.5 and height 1, so the bottom stays at
                // -1.
                controller.center = new Vector3(originalCenter.x, originalCenter.y - heightDelta * 0.5f, originalCenter.z);
                _dataHelper.IsCrouched = true;
            }
            
        }
    }
}
