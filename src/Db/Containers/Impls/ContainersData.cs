/*
 * Asset type for the container config, created from the Databases menu and identified as
 * ContainersData.
 */
namespace Db.Containers.Impls;

using UnityEngine;
using Plugins.Libs.UnityGoogleSheetsDatabase.Runtime;

[CreateAssetMenu(menuName = "Databases/ContainersData", fileName = "ContainersData")]
public class ContainersData : DataBase<ContainersDataVo>
{
    public override string ConfigName => "ContainersData";
}
