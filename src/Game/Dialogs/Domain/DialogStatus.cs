/*
 * Progress of a dialog; NotStarted is 0 and so is the default.
 */
namespace Game.Dialogs.Domain
{
    public enum DialogStatus
    {
        NotStarted,
        InProgress,
        Completed
    }
}
