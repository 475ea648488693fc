/*
 * ScriptableObject asset wrapping OrderStationTimingsVo, created from the Databases menu and
 * identified by ConfigName "OrderStationTimingsData".
 */
using Plugins.Libs.UnityGoogleSheetsDatabase.Runtime;
using UnityEngine;

namespace Db.OrderStation.Impls
{
    [CreateAssetMenu(menuName = "Databases/OrderStationTimingsData", fileName = "OrderStationTimingsData")]
    public class OrderStationTimingsData : DataBase<OrderStationTimingsVo>
    {
        public override string ConfigName => "OrderStationTimingsData";
    }
}
