/*
 * Weapon category enum, a serializable per-level weapon record, and lookups that take a level
 * along with the weapon or currency Uid.
 */
namespace Db.Weapons
{
    using System;
    using Game.Core.Uids;

    public enum EWeaponType : byte
    {
        Vacuum,
        Firearms,
        Melee
    }

    [Serializable]
    public struct WeaponVo
    {
        public Uid id;
        public Uid currencyId;
        public string name;
        public int level;
        public EWeaponType type;
        public float range;
        public float attackAngle;
        public double activationDelay;
        public float dps;
    }

    public interface IWeaponsBase
    {
        WeaponVo GetWeapon(Uid id, int level);
        /// <summary>
        /// Maps a currency Uid and level to a weapon Uid; returns false when none matches.
        /// </summary>
        bool TryGetWeaponByCurrency(Uid currencyId, int level, out Uid weaponId);
    }
}
