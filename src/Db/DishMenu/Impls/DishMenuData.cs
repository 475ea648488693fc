/*
 * Asset type for the dish menu config, created from the Databases menu and identified as
 * DishMenuData.
 */
namespace Db.DishMenu.Impls;

using UnityEngine;
using Plugins.Libs.UnityGoogleSheetsDatabase.Runtime;

[CreateAssetMenu(menuName = "Databases/DishMenuData", fileName = "DishMenuData")]
public class DishMenuData : DataBase<DishMenuDataVo>
{
    public override string ConfigName => "DishMenuData";
}
