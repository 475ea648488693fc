namespace Game.UI
{
    /// <summary>
    /// Состояние открытых окон UI.
    /// </summary>
    public interface IUiWindowStateService
    {
        void SetOpen(UiWindowId id, bool open);
        bool IsOpen(UiWindowId id);
        /// <summary>
        /// Leaves out the given window, so a window can ask whether anything else is open.
        /// </summary>
        bool IsAnyOtherOpen(UiWindowId self);
    }
}
