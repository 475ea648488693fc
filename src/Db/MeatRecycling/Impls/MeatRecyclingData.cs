/*
 * ScriptableObject asset holding MeatRecyclingDataVo, created from the Databases menu and named by
 * ConfigName "MeatRecyclingData".
 */
using Plugins.Libs.UnityGoogleSheetsDatabase.Runtime;
using UnityEngine;

namespace Db.MeatRecycling.Impls
{
    [CreateAssetMenu(menuName = "Databases/MeatRecyclingData", fileName = "MeatRecyclingData")]
    public class MeatRecyclingData : DataBase<MeatRecyclingDataVo>
    {
        public override string ConfigName => "MeatRecyclingData";
    }
}
