using Game.Core.Uids;

namespace Game.Weapons.Core
{
    /// <summary>
    /// A weapon instance: equipping and firing.
    /// </summary>
    public interface IWeapon
    {
        bool IsEquipped { get; }

        /// <summary>
        /// Context, weapon Uid and level arrive with Equip rather than at construction.
        /// </summary>
        void Equip(WeaponContext context, Uid weaponUid, int level);
        void Unequip();
        void StartFire();
        void StopFire();
    }
}
