/*
 * Asset type for the gatherable config, created from the Databases menu and identified as
 * GatherableData.
 */
using UnityEngine;
using Plugins.Libs.UnityGoogleSheetsDatabase.Runtime;

namespace Db.Gatherable.Impls
{
    [CreateAssetMenu(menuName = "Databases/GatherableData", fileName = "GatherableData")]
    public class GatherableData : DataBase<GatherableDataVo>
    {
        public override string ConfigName => "GatherableData";
    }
}
