/*
 * Command contract whose single Execute method runs one action with no arguments or result.
 */
namespace Core.FPC.Commands
{
    public interface IFpcCommand
    {
        void Execute();
    }
}
