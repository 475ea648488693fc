using UnityEngine;
using Zenject;
using Db.Currencies;
using Game.Core.Uids;
using Game.Currency;
using Game.Inventory;
using Game.Inventory.Abstractions;
using Game.Inventory.Domain;
using Core.IdMapping;

namespace Game.Inventory.Debug
{
    /// <summary>
    /// Отладочные пункты для управления инвентарем.
    /// Хранит ссылку на базу валют.
    /// </summary>
    public class InventoryDebugMenuItems
    {
        /// <summary>
        /// Глобальный доступ к экземпляру InventoryDebugMenuItems
        /// </summary>
        private static InventoryDebugMenuItems _instance;
        
        /// <summary>
        /// Kept for debug menu items that need currency data.
        /// </summary>
        private readonly ICurrenciesBase _currenciesBase;

        public InventoryDebugMenuItems(ICurrenciesBase currenciesBase)
        {
            _currenciesBase = currenciesBase;
            // Each new instance replaces the static one, so the most recently constructed instance
            // is the one held.
            _instance = this;
        }

    }
}
