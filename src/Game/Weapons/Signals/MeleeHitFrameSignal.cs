/*
 * Immutable signal payload naming, by Uid, the melee weapon whose hit frame occurred.
 */
using Game.Core.Uids;

namespace Game.Weapons.Signals
{
    public readonly struct MeleeHitFrameSignal
    {
        public readonly Uid WeaponUid;

        public MeleeHitFrameSignal(Uid weaponUid)
        {
            WeaponUid = weaponUid;
        }
    }
}
