/*
 * Looks up weapons from the "WeaponsData" config asset, either by id and level or by currency and
 * level. Each query calls Initialize first.
 */
using System.Linq;
using Db.Assets;
using Db.Utils;
using Game.Core.Uids;
using Plugins.Libs.UnityGoogleSheetsDatabase.Runtime;
using UnityEngine;

namespace Db.Weapons.Impls
{
    public class WeaponsBase : ARemoteBase<WeaponsDataVo>, IWeaponsBase
    {
        protected override string AssetName => "WeaponsData";

        /// <summary>
        /// Both id and level must match; the result is null when no entry does.
        /// </summary>
        public WeaponVo GetWeapon(Uid id, int level)
        {
            Initialize();
            return Data.weapons.FirstOrDefault(c => c.id == id && c.level == level);
        }

        /// <summary>
        /// Scans linearly and returns the first weapon whose currency and level both match. On no
        /// match or missing data it returns false with weaponId set to Uid.Empty.
        /// </summary>
        public bool TryGetWeaponByCurrency(Uid currencyId, int level, out Uid weaponId)
        {
            Initialize();
            if (Data?.weapons == null)
            {
                weaponId = Uid.Empty;
                return false;
            }

            for (var i = 0; i < Data.weapons.Length; i++)
            {
                var weapon = Data.weapons[i];
                if (weapon.currencyId == currencyId && weapon.level == level)
                {
                    weaponId = weapon.id;
                    return true;
                }
            }

            weaponId = Uid.Empty;
            return false;
        }

        protected override string GetRemoteJson()
        {
            return string.Empty;
        }
    }
}
