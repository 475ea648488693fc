/*
 * Holds one on/off flag for placement mode; SetActive is the only way to change it.
 */
namespace Game.Placeables
{
    /// <summary>
    /// Состояние placement-режима: активен/не активен.
    /// </summary>
    public sealed class PlacementModeState : IPlacementModeState
    {
        public bool IsActive { get; private set; }

        public void SetActive(bool active)
        {
            IsActive = active;
        }
    }
}
