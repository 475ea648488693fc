/*
 * Asset type for the currency config, created from the Databases menu and identified as
 * CurrenciesData.
 */
using UnityEngine;
using Plugins.Libs.UnityGoogleSheetsDatabase.Runtime;

namespace Db.Currencies.Impls
{
    [CreateAssetMenu(menuName = "Databases/CurrenciesData", fileName = "CurrenciesData")]
    public class CurrenciesData : DataBase<CurrenciesDataVo>
    {
        public override string ConfigName => "CurrenciesData";
    }
}
