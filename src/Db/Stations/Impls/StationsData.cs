/*
 * ScriptableObject asset holding StationsDataVo, created from the Databases menu and named by
 * ConfigName "StationsData".
 */
using Plugins.Libs.UnityGoogleSheetsDatabase.Runtime;
using UnityEngine;

namespace Db.Stations.Impls
{
    [CreateAssetMenu(menuName = "Databases/StationsData", fileName = "StationsData")]
    public class StationsData : DataBase<StationsDataVo>
    {
        public override string ConfigName => "StationsData";
    }
}
