namespace Game.Tavern
{
    /// <summary>
    /// Состояние таверны (открыта или закрыта)
    /// </summary>
    public interface ITavernStateService
    {
        /// <summary>
        /// Read-only here, since nothing in this contract opens or closes the tavern.
        /// </summary>
        bool IsOpen { get; }
    }
}
