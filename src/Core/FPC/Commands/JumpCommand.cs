/*
 * Starts a jump by setting the vertical velocity that MoveCommand then integrates with gravity.
 */
using Core.FPC.Data;

namespace Core.FPC.Commands
{
    public sealed class JumpCommand : IFpcCommand
    {
        private readonly FpcDataHelper _dataHelper;
        private readonly CrouchCommand _crouchCommand;
        
        public JumpCommand(FpcDataHelper dataHelper, CrouchCommand crouchCommand)
        {
            _dataHelper = dataHelper;
            _crouchCommand = crouchCommand;
        }
        
        public void Execute()
        {
            // Apply jump impulse only when grounded
            if (_dataHelper.IsGrounded)
            {
                _dataHelper.VerticalVelocity = _dataHelper.JumpData.jumpPower;
                _dataHelper.IsGrounded = false;
            }

            // In toggle mode a jump also ends a crouch, because CrouchCommand sees IsCrouched true
            // and restores full size; hold mode leaves that to the key release.
            if (_dataHelper.IsCrouched && !_dataHelper.CrouchData.holdToCrouch)
                _crouchCommand.Execute();
        }
    }
}
