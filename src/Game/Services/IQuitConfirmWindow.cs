namespace Game.Services
{
    /// <summary>
    /// Окно подтверждения выхода.
    /// </summary>
    public interface IQuitConfirmWindow
    {
        void Show();
        void Hide();
        /// <summary>
        /// IsOpen is a method here, unlike the IsOpen property on ITavernStateService.
        /// </summary>
        bool IsOpen();
    }
}
