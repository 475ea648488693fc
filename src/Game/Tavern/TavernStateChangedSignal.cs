namespace Game.Tavern
{
    /// <summary>
    /// Сигнал об изменении состояния таверны.
    /// </summary>
    public class TavernStateChangedSignal
    {
        /// <summary>
        /// Открыта ли таверна.
        /// </summary>
        public bool IsOpen { get; }

        /// <summary>
        /// Создает экземпляр сигнала изменения состояния таверны.
        /// </summary>
        /// <param name="isOpen">Открыта ли таверна.</param>
        public TavernStateChangedSignal(bool isOpen)
        {
            // Immutable snapshot: the open state is fixed when the signal is created.
            IsOpen = isOpen;
        }
    }
}
