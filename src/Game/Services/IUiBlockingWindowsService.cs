/*
 * Reports whether any window counted as blocking is currently open.
 */
namespace Game.Services
{
    public interface IUiBlockingWindowsService
    {
        bool IsAnyBlockingWindowOpen();
    }
}
