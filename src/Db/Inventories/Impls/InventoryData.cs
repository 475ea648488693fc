/*
 * Asset type for the inventory config, shaped by InventoriesDataVo, created from the Databases
 * menu and identified as InventoryData.
 */
namespace Db.Inventories.Impls;

using Db.Containers;
using Game.Currency;
using UnityEngine;
using Plugins.Libs.UnityGoogleSheetsDatabase.Runtime;
using Game.Core.Uids;

[CreateAssetMenu(menuName = "Databases/InventoryData", fileName = "InventoryData")]
public class InventoryData : DataBase<InventoriesDataVo>
{
    public override string ConfigName => "InventoryData";
}
