/*
 * Copies the CharacterController's grounded flag, which reflects its last Move call, into the
 * shared FpcDataHelper for later commands.
 */
using Core.FPC.Data;

namespace Core.FPC.Commands
{
    public sealed class CheckGroundCommand : IFpcCommand
    {
        private readonly FpcDataHelper _dataHelper;

        public CheckGroundCommand(FpcDataHelper dataHelper)
        {
            _dataHelper = dataHelper;
        }
        
        public void Execute()
        {
            _dataHelper.IsGrounded = _dataHelper.Controller.isGrounded;
        }
    }
}
