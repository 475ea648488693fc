using System;
using Game.Currency;
using Game.Inventory.Abstractions;
using Zenject;
using Db.Currencies;
using Game.Inventory.Domain;
using Game.Wallets.Impls;
using Game.Core.Uids;

namespace Game.Inventory.Application
{
    /// <summary>
    /// Класс <see cref="InventoryService"/> предоставляет сервис для управления инвентарём.
    /// </summary>
    public sealed class InventoryService : IInventoryService, IInitializable, IDisposable
    {
        private readonly IInventoryRepository _repo;
        private readonly ICurrencyInventoryService _stacker;
        private readonly IInventoryManipulator _manipulator;
        private readonly SignalBus _signalBus;
        private readonly ICurrenciesBase _currenciesBase;
        
        public InventoryService(IInventoryRepository repo, ICurrencyInventoryService stacker, IInventoryManipulator manipulator, SignalBus signalBus, ICurrenciesBase currenciesBase)
        {
            _repo = repo;
            _stacker = stacker;
            _manipulator = manipulator;
            _signalBus = signalBus;
            _currenciesBase = currenciesBase;
        }
        
        /// <summary>
        /// Обработчик инициализации сервиса.
        /// </summary>
        public void Initialize()
        {
            // Every wallet change is mirrored into inventory stacks while the service is alive.
            _signalBus.Subscribe<WalletCurrencyChangedSignal>(OnWalletChanged);
        }
        
        /// <summary>
        /// Обработчик освобождения ресурсов сервиса.
        /// </summary>
        public void Dispose()
        {
            // TryUnsubscribe tolerates a missing subscription, so Dispose is harmless if
            // Initialize never ran.
            _signalBus.TryUnsubscribe<WalletCurrencyChangedSignal>(OnWalletChanged);
        }

        /// <summary>
        /// Обрабатывает изменения на кошельке
        /// </summary>
        private void OnWalletChanged(WalletCurrencyChangedSignal signal)
        {
            var walletChange = signal.Event;
            // Only the delta is mirrored; e.g. 30 → 25 gives -5, which removes 5 from the stack.
            var amountChange = walletChange.NewAmount - walletChange.PreviousAmount;
            
            // A no-op change must not touch the stacks.
            if (amountChange == 0)
                return;
                
            // Money lives only in the wallet, so it is not duplicated into the inventory;
            // currencies missing from the base are still mirrored.
            if (_currenciesBase.TryGetCurrency(walletChange.CurrencyId, out var currencyVo) && 
                currencyVo.type == ECurrencyType.Money) {
                return;
            }
            
            // The stacker takes a positive amount; the sign only chooses between add and remove.
            var inventoryChange = new CurrencyAmount(walletChange.CurrencyId, Math.Abs(amountChange));
            
            if (amountChange > 0)
            {
                // The wallet's Id is used directly as the inventory Id, so each wallet maps to the
                // inventory sharing its Uid.
                _stacker.AddCurrency(walletChange.Id, inventoryChange);
            }
            else
            {
                _stacker.RemoveCurrency(walletChange.Id, inventoryChange);
            }
        }
        
        /// <summary>
        /// Перемещает валюту из одного слота в другой.
        /// </summary>
        /// <param name="inventoryId">Идентификатор инвентаря.</param>
        /// <param name="fromIndex">Индекс слота, из которого перемещается валюта.</param>
        /// <param name="toIndex">Индекс слота, в который перемещается валюта.</param>
        /// <returns>Возвращает true, если перемещение прошло успешно, в противном случае false.</returns>
        public bool MoveItem(Uid inventoryId, int fromIndex, int toIndex)
        {
            return _manipulator.MoveItem(inventoryId, fromIndex, toIndex);
        }
        
        /// <summary>
        /// Объединяет валюту из одного слота в другой.
        /// </summary>
        /// <param name="inventoryId">Идентификатор инвентаря.</param>
        /// <param name="fromIndex">Индекс слота, из которого объединяется валюта.</param>
        /// <param name="toIndex">Индекс слота, в который объединяется валюта.</param>
        /// <returns>Возвращает true, если объединение прошло успешно, в противном случае false.</returns>
        public bool MergeItems(Uid inventoryId, int fromIndex, int toIndex)
        {
            return _manipulator.MergeItems(inventoryId, fromIndex, toIndex);
        }
        
        /// <summary>
        /// Меняет местами валюту из одного слота в другой.
        /// </summary>
        /// <param name="inventoryId">Идентификатор инвентаря.</param>
        /// <param name="fromIndex">Индекс слота, из которого меняется валюта.</param>
        /// <param name="toIndex">Индекс слота, в который меняется валюта.</param>
        /// <returns>Возвращает true, если замена прошла успешно, в противном случае false.</returns>
        public bool SwapItems(Uid inventoryId, int fromIndex, int toIndex)
        {
            return _manipulator.SwapItems(inventoryId, fromIndex, toIndex);
        }
        
        /// <summary>
        /// Удаляет валюту из указанного индекса.
        /// </summary>
        /// <param name="inventoryId">Идентификатор инвентаря.</param>
        /// <param name="index">Индекс слота, из которого удаляется валюта.</param>
        /// <returns>Возвращает true, если удаление прошло успешно, в противном случае false.</returns>
        public bool RemoveItem(Uid inventoryId, int index)
        {
            return _manipulator.RemoveItem(inventoryId, index);
        }
        
        /// <summary>
        /// Попытка получить инвентарь по идентификатору.
        /// </summary>
        /// <param name="id">Идентификатор инвентаря.</param>
        /// <param name="inventory">Найденный инвентарь.</param>
        /// <returns>Возвращает true, если инвентарь найден, в противном случае false.</returns>
        public bool TryGetInventory(Uid id, out Domain.Inventory inventory)
        {
            // A missing inventory is reported as false with inventory set to null.
            inventory = _repo.Get(id);
            return inventory != null;
        }
    }
}
