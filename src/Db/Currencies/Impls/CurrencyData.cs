/*
 * Currency content asset with an icon; its vo field is filled in at runtime from the currency
 * config.
 */
using UnityEngine;
using Unity.VisualScripting;

namespace Db.Currencies.Impls
{
    [CreateAssetMenu(menuName = "Content/CurrencyData", fileName = "CurrencyData")]
    public class CurrencyData : ScriptableObject
    {
        public Sprite icon;

        [DoNotSerialize]
        public CurrencyVo vo;
    }
}
