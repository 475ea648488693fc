/*
 * A single on/off flag marking whether placement mode is active.
 */
namespace Game.Placeables
{
    public interface IPlacementModeState
    {
        bool IsActive { get; }
        void SetActive(bool active);
    }
}
