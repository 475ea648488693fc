/*
 * Immutable payload carrying the vacuum container's current fill and its maximum, read by the
 * container bar controller.
 */
using Game.Weapons.Signals;
using UnityEngine;

namespace Game.UI.Hud
{
    public readonly struct UpdateVacuumContainerCapacitySignal
    {
        public int Current { get; }
        public int Max { get; }

        public UpdateVacuumContainerCapacitySignal(int current, int max)
        {
            Current = current;
            Max = max;
        }
    }
}
