/*
 * Immutable signal carrying whether the vacuum container bar should be visible.
 */
using UnityEngine;

namespace Game.Weapons.Signals
{
    public readonly struct VacuumContainerBarVisibleSignal
    {
        public bool Visible { get; }

        public VacuumContainerBarVisibleSignal(bool visible)
        {
            Visible = visible;
        }
    }
}
