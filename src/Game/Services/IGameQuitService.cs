namespace Game.Services
{
    /// <summary>
    /// Выход из игры (без бизнес-состояния).
    /// </summary>
    public interface IGameQuitService
    {
        /// <summary>
        /// Only quits, so any saving has to happen before this call.
        /// </summary>
        void Quit();
    }
}
