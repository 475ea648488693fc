/*
 * ScriptableObject asset holding WeaponsDataVo, created from the Databases menu and named by
 * ConfigName "WeaponsData".
 */
using Plugins.Libs.UnityGoogleSheetsDatabase.Runtime;
using UnityEngine;

namespace Db.Weapons.Impls
{
    [CreateAssetMenu(menuName = "Databases/WeaponsData", fileName = "WeaponsData")]
    public class WeaponsData : DataBase<WeaponsDataVo>
    {
        public override string ConfigName => "WeaponsData";
    }
}
