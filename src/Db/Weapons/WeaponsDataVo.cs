/*
 * Serializable root for weapon config: an array of WeaponVo entries.
 */
using System;

namespace Db.Weapons
{
    [Serializable]
    public class WeaponsDataVo
    {
        public WeaponVo[] weapons;
    }
}
