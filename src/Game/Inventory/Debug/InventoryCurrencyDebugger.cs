/*
 * Debug tool that loads every currency from the currency base and grants a chosen amount either to
 * the player's wallet or to the inventory mapped from the "INV_Player" key. Money-type currencies
 * go through ICurrencyService.AddPlayer. Other types, and ids the base does not know, go to
 * ICurrencyInventoryService.AddCurrency. Start fills the currency list, which the private add
 * method indexes by the selected index, so the list must be loaded before that path can add
 * anything. ShowInventoryInfo logs the filled cells of that same inventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;
using Db.Currencies;
using Game.Core.Uids;
using Game.Currency;
using Game.Inventory;
using Game.Inventory.Abstractions;
using Game.Inventory.Domain;
using Db.Utils;
using Core.IdMapping;

namespace Game.Inventory.Debug
{
    /// <summary>
    /// Отладочный компонент для добавления валюты в инвентарь.
    /// Загружает список валют и позволяет добавлять валюту
    /// в кошелек игрока или в инвентарь
    /// </summary>
    public class InventoryCurrencyDebugger : MonoBehaviour
    {
        /// <summary>
        /// These are field-injected, so they stay null if the component was never injected. Each
        /// method here checks the services it uses and logs a warning instead of calling a missing
        /// one.
        /// </summary>
        [Inject] private ICurrenciesBase _currenciesBase;
        [Inject] private ICurrencyInventoryService _currencyInventoryService;
        [Inject] private ICurrencyService _currencyService;
        [Inject] private IInventoryRepository _inventoryRepository;

        /// <summary>
        /// Hidden from the default inspector but still serialized, so the scene keeps its value. It
        /// is the amount AddSelectedCurrencyToInventory grants.
        /// </summary>
        [HideInInspector]
        [SerializeField] private int currencyAmount = 20; // Количество добавляемой валюты
        [HideInInspector]
        [SerializeField] private bool showDebugInfo = true;

        /// <summary>
        /// Index into _availableCurrencies, starting at 0 so the first loaded currency is selected.
        /// It is checked against the list bounds before each add.
        /// </summary>
        private int _selectedCurrencyIndex = 0;
        /// <summary>
        /// Exposed by reference through AvailableCurrencies and refilled in place by
        /// LoadAvailableCurrencies, so anyone holding the list sees reloads.
        /// </summary>
        private List<CurrencyVo> _availableCurrencies = new List<CurrencyVo>();
        
        /// <summary>
        /// Доступ к списку валют
        /// </summary>
        public List<CurrencyVo> AvailableCurrencies => _availableCurrencies;


        /// <summary>
        /// Fills the currency list once when the component starts. LoadAvailableCurrencies can be
        /// called again to refresh it.
        /// </summary>
        private void Start()
        {
            LoadAvailableCurrencies();
        }

        /// <summary>
        /// Загружает доступные валюты из базы данных
        /// </summary>
        public void LoadAvailableCurrencies()
        {
            // Without a base, the existing list is left as it is rather than cleared.
            if (_currenciesBase == null)
            {
                UnityEngine.Debug.LogWarning("[LoadAvailableCurrencies] _currenciesBase == null");
                return;
            }

            // Гарантируем, что Remote-база валют проинициализирована перед чтением
            try
            {
                // Only a base that also implements IRemoteBase is initialized. A failure is logged
                // and loading carries on with whatever GetAllCurrency returns.
                if (_currenciesBase is IRemoteBase rb)
                {
                    rb.Initialize();
                }
            }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogWarning("[LoadAvailableCurrencies] Не удалось Initialize() currencies base: " + ex.Message);
                }

                // Clearing before reading makes a reload replace the list instead of appending to
                // it. For example, with 3 currencies loaded and 5 in the base, a reload gives 5,
                // not 8.
                _availableCurrencies.Clear();

                // Загружаем все валюты из базы данных
                var currencies = _currenciesBase.GetAllCurrency();
                // A null or empty array leaves the list empty, which triggers the warning below.
                if (currencies != null && currencies.Length > 0)
                {
                    _availableCurrencies.AddRange(currencies);
                }

            if (_availableCurrencies.Count == 0)
            {
                UnityEngine.Debug.LogWarning("Не удалось загрузить валюты из базы");
            }
        }

        /// <summary>
        /// Добавляет выбранную валюту в инвентарь
        /// </summary>
        private void AddSelectedCurrencyToInventory()
        {
            // Both guards log and return without touching the wallet or the inventory.
            if (_availableCurrencies.Count == 0)
            {
                UnityEngine.Debug.LogError("Нет доступных валют для добавления!");
                return;
            }

            // The valid range is 0 to Count-1. With 4 currencies loaded, an index of 4 or -1 is
            // rejected.
            if (_selectedCurrencyIndex < 0 || _selectedCurrencyIndex >= _availableCurrencies.Count)
            {
                UnityEngine.Debug.LogError($"Некорректный индекс валюты: {_selectedCurrencyIndex}");
                return;
            }

            var selectedCurrency = _availableCurrencies[_selectedCurrencyIndex];
            // The same amount struct goes to either destination. The amount comes from the
            // serialized field, 20 by default.
            var currencyAmountStruct = new CurrencyAmount(selectedCurrency.id, currencyAmount);

            // Для валют типа Money добавляем напрямую в кошелек игрока, для остальных - в инвентарь
            if (selectedCurrency.type == ECurrencyType.Money)
            {
                // Для валют типа Money добавляем напрямую в кошелек игрока
                if (_currencyService != null)
                {
                    // Добавляем в кошелек игрока через ICurrencyService
                    bool success = _currencyService.AddPlayer(currencyAmountStruct);

                    // AddPlayer's result only decides which log line is written; nothing is
                    // retried.
                    if (success)
                    {
                        UnityEngine.Debug.Log($"Добавлено {currencyAmount} единиц валюты '{selectedCurrency.currencyName}' в кошелек игрока");
                    }
                    else
                    {
                        UnityEngine.Debug.LogError($"Не удалось добавить валюту '{selectedCurrency.currencyName}' в кошелек");
                    }
                }
                else
                {
                    // With no currency service, nothing is granted and only this warning is
                    // logged.
                    UnityEngine.Debug.LogWarning($"ICurrencyService не найден! Симуляция добавления {currencyAmount} единиц валюты '{selectedCurrency.currencyName}' в кошелек игрока");
                }
            }
            else
            {
                // Для других типов валют используем инвентарь
                if (_currencyInventoryService != null)
                {
                    // The player inventory Uid is derived from the fixed key "INV_Player" on every
                    // call. The add paths and ShowInventoryInfo all use this same key, so they
                    // address the same inventory.
                    var inventoryId = UidMappingService.GetOrCreateUid("INV_Player");

                    bool success = _currencyInventoryService.AddCurrency(inventoryId, currencyAmountStruct);

                    if (success)
                    {
                        UnityEngine.Debug.Log($"Добавлено {currencyAmount} единиц валюты '{selectedCurrency.currencyName}' в инвентарь INV_Player");
                    }
                    else
                    {
                        UnityEngine.Debug.LogError($"Не удалось добавить валюту '{selectedCurrency.currencyName}' в инвентарь");
                    }
                }
                else
                {
                    // As with the wallet branch, a missing inventory service means nothing is
                    // added.
                    UnityEngine.Debug.LogWarning($"ICurrencyInventoryService не найден! Симуляция добавления {currencyAmount} единиц валюты '{selectedCurrency.currencyName}' в инвентарь INV_Player");
                }
            }
        }

        /// <summary>
        /// Добавляет указанную валюту в инвентарь (публичный метод для внешнего вызова)
        /// </summary>
        public void AddCurrencyToInventory(Uid currencyId, int amount)
        {
            // Unlike the selected-index path, this takes any id and amount and passes the amount
            // on as given.
            var currencyAmountStruct = new CurrencyAmount(currencyId, amount);

            // Проверяем тип валюты по ID
            if (_currenciesBase != null && _currenciesBase.TryGetCurrency(currencyId, out var currencyVo))
            {
                // A known Money currency goes to the wallet, and any other known type goes to the
                // inventory.
                if (currencyVo.type == ECurrencyType.Money)
                {
                    // Для валют типа Money добавляем напрямую в кошелек игрока
                    if (_currencyService != null)
                    {
                        bool success = _currencyService.AddPlayer(currencyAmountStruct);

                        if (success)
                        {
                            UnityEngine.Debug.Log($"Добавлено {amount} единиц валюты '{currencyVo.currencyName}' в кошелек игрока");
                        }
                        else
                        {
                            UnityEngine.Debug.LogError($"Не удалось добавить валюту '{currencyVo.currencyName}' в кошелек");
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning($"ICurrencyService не найден! Симуляция добавления {amount} единиц валюты '{currencyVo.currencyName}' в кошелек игрока");
                    }
                }
                else
                {
                    // Для других типов валют используем инвентарь
                    if (_currencyInventoryService != null)
                    {
                        var inventoryId = UidMappingService.GetOrCreateUid("INV_Player");

                        bool success = _currencyInventoryService.AddCurrency(inventoryId, currencyAmountStruct);

                        if (success)
                        {
                            UnityEngine.Debug.Log($"Добавлено {amount} единиц валюты '{currencyVo.currencyName}' в инвентарь INV_Player");
                        }
                        else
                        {
                            UnityEngine.Debug.LogError($"Не удалось добавить валюту '{currencyVo.currencyName}' в инвентарь");
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning($"ICurrencyInventoryService не найден! Симуляция добавления {amount} единиц валюты '{currencyVo.currencyName}' в инвентарь INV_Player");
                    }
                }
            }
            else
            {
                // Если валюта не найдена в базе, используем инвентарь как fallback
                if (_currencyInventoryService != null)
                {
                    // An id missing from the base, or a missing base, still falls back to the
                    // player inventory.
                    var inventoryId = UidMappingService.GetOrCreateUid("INV_Player");

                    bool success = _currencyInventoryService.AddCurrency(inventoryId, currencyAmountStruct);

                    if (success)
                    {
                        // The currency is named by its raw id here, since no CurrencyVo was found
                        // for it.
                        UnityEngine.Debug.Log($"Добавлено {amount} единиц валюты с ID {currencyId} в инвентарь INV_Player");
                    }
                    else
                    {
                        UnityEngine.Debug.LogError($"Не удалось добавить валюту с ID {currencyId} в инвентарь");
                    }
                }
                else
                {
                    UnityEngine.Debug.LogWarning($"ICurrencyInventoryService не найден! Симуляция добавления {amount} единиц валюты с ID {currencyId} в инвентарь INV_Player");
                }
            }
        }

        /// <summary>
        /// Показывает информацию об инвентаре
        /// </summary>
        public void ShowInventoryInfo()
        {
            // Without a repository, only the loaded currency names are logged, so the method still
            // reports something.
            if (_inventoryRepository == null)
            {
                UnityEngine.Debug.LogWarning("IInventoryRepository не найден! Показываю базовую информацию:");
                UnityEngine.Debug.Log("Информация об инвентаре INV_Player:");
                UnityEngine.Debug.Log("  Владелец: INV_Player");
                UnityEngine.Debug.Log("  Компонент: InventoryCurrencyDebugger");
                UnityEngine.Debug.Log($"  Доступные валюты: {_availableCurrencies.Count}");

                foreach (var currency in _availableCurrencies)
                {
                    UnityEngine.Debug.Log($"    - {currency.currencyName}");
                }
                return;
            }

            // Looks up the same inventory that the add methods write to.
            var uid = UidMappingService.GetOrCreateUid("INV_Player");
            var selectedInventory = _inventoryRepository.Get(uid);
           
            if (selectedInventory != null)
            {
                UnityEngine.Debug.Log($"Инвентарь INV_Player:");
                UnityEngine.Debug.Log($"  Владелец: {selectedInventory.Owner}");
                UnityEngine.Debug.Log($"  Количество ячеек: {selectedInventory.Cells.Count}");

                // Only non-empty cells are listed, while the cell count logged above includes the
                // empty ones.
                var filledCells = selectedInventory.Cells.Where(c => !c.IsEmpty).ToList();
                UnityEngine.Debug.Log($"  Заполненных ячеек: {filledCells.Count}");

                foreach (var cell in filledCells)
                {
                    // Known currencies print by name and unknown ones by their Uid, for example
                    // "Ячейка 2: 15 x Gold" versus "Ячейка 2: 15 x " followed by the Uid.
                    if (_currenciesBase != null && _currenciesBase.TryGetCurrency(cell.Currency.Uid, out var currencyVo))
                    {
                        UnityEngine.Debug.Log($"    Ячейка {cell.Index}: {cell.Currency.Value} x {currencyVo.currencyName}");
                    }
                    else
                    {
                        UnityEngine.Debug.Log($"    Ячейка {cell.Index}: {cell.Currency.Value} x {cell.Currency.Uid}");
                    }
                }
            }
            else
            {
                UnityEngine.Debug.Log("Инвентарь для INV_Player не найден!");
            }
        }
    }
}
