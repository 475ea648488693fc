/*
 * Handles a click on a cooking station in one of three ways, checked in order. If the station's
 * output holds any dish with a positive count, the click hands one dish to the player. If the
 * station is still processing, the click does nothing. Otherwise it opens the dish selection
 * window bound to the station's Uid. The quick take picks a known dish from the output, checks
 * that the player holds the item the dish requires, adds one dish to the player inventory, and
 * then takes one unit from the held slot and one dish from the output. Two snapshot helpers find
 * which inventory cell received the dish, so a signal can point the UI at that slot.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Core.IdMapping;
using Db.DishMenu;
using Db.Stations;
using Game.Core.Uids;
using Game.Characters.Interfaces;
using Game.Currency;
using Game.Inventory;
using Game.Inventory.Abstractions;
using Game.Inventory.Domain;
using Game.Inventory.Signals;
using Game.Interactables.Data;
using Game.PlayerHeldItem;
using Game.Stations;
using Game.Tavern;
using Game.UI.DishMenu;
using Game.UI.Inventory;
using UnityEngine;
using Zenject;

namespace Game.Interactables.Handlers.StationTypes
{
    /// <summary>
    /// Обработчик кулинарных станций (Cooking).
    /// Кликнул по станции — сразу открылось окно выбора блюда для этой станции. Если в выходе станции уже есть готовое блюдо — клик забирает его в инвентарь игрока.
    /// </summary>
    public class CookingStationHandler : IStationTypeHandler
    {
        private readonly DishMenuView _dishMenuView;
        private readonly DishMenuController _dishMenuController;
        private readonly RecipeMenuView _recipeMenuView;
        private readonly RecipeMenuController _recipeMenuController;
        private readonly InventoryController _inventoryController;
        private readonly IDishMenuBase _dishMenuBase;
        private readonly IInventoryService _inventoryService;
        private readonly ICurrencyInventoryService _currencyInventoryService;
        private readonly IInventoryRepository _inventoryRepository;
        private readonly IPlayerHeldItemService _playerHeldItemService;
        private readonly StationFacade _stationFacade;
        private readonly SignalBus _signalBus;

        public EStationType HandledStationType => EStationType.Cooking;

        public CookingStationHandler(
            DishMenuView dishMenuView,
            DishMenuController dishMenuController,
            RecipeMenuView recipeMenuView,
            RecipeMenuController recipeMenuController,
            InventoryController inventoryController,
            IDishMenuBase dishMenuBase,
            IInventoryService inventoryService,
            ICurrencyInventoryService currencyInventoryService,
            IInventoryRepository inventoryRepository,
            IPlayerHeldItemService playerHeldItemService,
            StationFacade stationFacade,
            SignalBus signalBus)
        {
            _dishMenuView = dishMenuView;
            _dishMenuController = dishMenuController;
            _recipeMenuView = recipeMenuView;
            _recipeMenuController = recipeMenuController;
            _inventoryController = inventoryController;
            _dishMenuBase = dishMenuBase;
            _inventoryService = inventoryService;
            _currencyInventoryService = currencyInventoryService;
            _inventoryRepository = inventoryRepository;
            _playerHeldItemService = playerHeldItemService;
            _stationFacade = stationFacade;
            _signalBus = signalBus;
        }

        /// <inheritdoc />
        public async Task<bool> Handle(InteractionData interactionData, ICharacter character, IStation station)
        {
            Debug.Log($"[{nameof(CookingStationHandler)}] Открываю меню {interactionData.Name} для {character.Type}");

            try
            {
                // The station's string Id is turned into the Uid that the dish menu controller
                // receives on the menu path.
                Uid stationUid = UidMappingService.GetOrCreateUid(interactionData.Id);

                // Missing menu objects end the interaction with false before any dish is taken or
                // any window opens.
                if (_dishMenuView == null || _dishMenuController == null)
                {
                    Debug.LogError($"[{nameof(CookingStationHandler)}] DishMenuView или DishMenuController не найдены в сцене! Убедитесь, что GameObject с DishMenuView добавлен в сцену.");
                    await Task.Yield();
                    return false;
                }

                if (_recipeMenuView == null || _recipeMenuController == null)
                {
                    Debug.LogError($"[{nameof(CookingStationHandler)}] RecipeMenuView или RecipeMenuController не найдены!");
                    await Task.Yield();
                    return false;
                }

                // Ready dishes take priority over the menu. The click returns true even when
                // TryQuickTakeReadyDish refuses, for example because the player holds the wrong
                // item. In that case the menu stays closed and nothing changes.
                if (HasAnyReadyDish(station))
                {
                    TryQuickTakeReadyDish(station);
                    await Task.Yield();
                    return true;
                }

                // While the station is cooking, the click reports success without opening the
                // menu, so a new dish cannot be chosen on a busy station.
                if (station.State.IsProcessing)
                {
                    await Task.Yield();
                    return true;
                }

                _dishMenuController.InitializeWithStation(stationUid, interactionData);
                _dishMenuView.Show();
                Debug.Log($"[{nameof(CookingStationHandler)}] Окно открыто для станции {stationUid}");
            }
            catch (Exception ex)
            {
                // Exceptions are logged with their stack trace and swallowed, and execution falls
                // through to the final return true.
                Debug.LogError($"[{nameof(CookingStationHandler)}] Ошибка при открытии окна: {ex.Message}\n{ex.StackTrace}");
            }

            // Reached after the menu opens or after a caught exception, and both report true.
            await Task.Yield();
            return true;
        }

        /// <summary>
        /// Есть ли в выходе станции хотя бы одно готовое блюдо.
        /// </summary>
        private static bool HasAnyReadyDish(IStation station)
        {
            // A null station, state or output counts as having no dish. Entries with zero or
            // negative counts are ignored, so an output of {A:0, B:2} gives true.
            if (station?.State?.Output == null || station.State.Output.Count == 0)
            {
                return false;
            }

            foreach (var pair in station.State.Output)
            {
                if (pair.Value > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns whether one dish moved from the station output into the player inventory. Every
        /// check before AddCurrency only reads state, so a false result up to that point leaves the
        /// inventories, the held item and the output unchanged. After the dish is added, the method
        /// spends the required held item, lowers the output, saves the stations and fires the
        /// pickup signal.
        /// </summary>
        private bool TryQuickTakeReadyDish(IStation station)
        {
            if (station?.State?.Output == null || station.State.Output.Count == 0)
            {
                return false;
            }

            DishVo chosenDish = null;
            long chosenAmount = 0L;

            // Берем первое готовое блюдо в выходе, у которого есть валидный DishVo в базе.
            foreach (var pair in station.State.Output)
            {
                if (pair.Value <= 0)
                {
                    continue;
                }

                // Output keys are dish currency ids and are mapped back to dish records here.
                // Entries without a record, or with an empty record id, are skipped so a later
                // entry can be chosen. When several dishes are ready, the dictionary's enumeration
                // order decides which one is taken.
                var dish = _dishMenuBase.GetDishByCurrencyId(pair.Key);
                if (dish == null || dish.id == Uid.Empty)
                {
                    continue;
                }

                chosenDish = dish;
                chosenAmount = pair.Value;
                break;
            }

            if (chosenDish == null || chosenAmount <= 0)
            {
                return false;
            }

            // resNeedToTake is the currency the player must be holding to collect this dish.
            var resourceNeed = chosenDish.resNeedToTake;
            // Для бесплатных блюд resNeedToTake может быть пуст.
            if (resourceNeed != Uid.Empty)
            {
                // Three checks must agree before anything is added. The held-item service must
                // report resNeedToTake with at least one unit, its owner inventory and slot index
                // must be valid, and the real cell at that slot must also hold at least one unit
                // of the same currency.
                if (!_playerHeldItemService.HasHeldItem || !_playerHeldItemService.HeldItem.HasValue)
                {
                    return false;
                }

                var held = _playerHeldItemService.HeldItem.Value;
                if (held.Uid != resourceNeed || held.Value < 1)
                {
                    return false;
                }

                var ownerUid = _playerHeldItemService.OwnerInventoryUid;
                var heldSlotIndex = _playerHeldItemService.HeldSlotIndex;
                if (!ownerUid.HasValue || ownerUid.Value == Uid.Empty)
                {
                    return false;
                }

                if (!heldSlotIndex.HasValue || heldSlotIndex.Value < 0)
                {
                    return false;
                }

                var ownerInventoryUid = ownerUid.Value;
                int slotIndex = heldSlotIndex.Value;
                if (!_inventoryService.TryGetInventory(ownerInventoryUid, out var heldSourceInventory))
                {
                    return false;
                }

                if (slotIndex >= heldSourceInventory.Cells.Count)
                {
                    return false;
                }

                var heldCell = heldSourceInventory.Cells[slotIndex];
                if (heldCell.IsEmpty || heldCell.Currency.Uid != resourceNeed || heldCell.Currency.Value < 1)
                {
                    return false;
                }
            }

            // Блюдо сразу кладется в инвентарь игрока.
            var playerUid = UidMappingService.GetOrCreateUid("CH_Player");
            // The player inventory is looked up by a Uid mapped from a fixed string id. If it is
            // not found, the method returns false with nothing changed.
            if (!_inventoryService.TryGetInventory(playerUid, out var playerInventory))
            {
                return false;
            }

            var playerInventoryUid = playerInventory.Id;
            // The snapshot has to be taken before AddCurrency so that FindAddedCurrencySlot can
            // tell which cell grew.
            var beforeSnapshot = CaptureInventorySnapshot(playerInventory);
            // Exactly one dish is given per click whatever the output count. With 3 ready, the
            // player gets 1 and the output keeps 2.
            var dishReward = new CurrencyAmount(chosenDish.dishCurrencyId, 1);
            if (!_currencyInventoryService.AddCurrency(playerInventoryUid, dishReward))
            {
                return false;
            }

            // Null when no cell holding the dish shows an increase. The signal then carries a null
            // slot.
            int? dishTargetSlotIndex = FindAddedCurrencySlot(playerInventory, beforeSnapshot, chosenDish.dishCurrencyId);

            // Тратим ресурс только после успешного начисления блюда.
            if (resourceNeed != Uid.Empty)
            {
                // Owner and slot are read again from the held-item service. If any of the checks
                // below fails, spending is skipped and the dish already added stays in the player
                // inventory.
                var ownerUid = _playerHeldItemService.OwnerInventoryUid;
                var heldSlotIndex = _playerHeldItemService.HeldSlotIndex;

                if (ownerUid.HasValue
                    && ownerUid.Value != Uid.Empty
                    && heldSlotIndex.HasValue
                    && heldSlotIndex.Value >= 0
                    && _inventoryService.TryGetInventory(ownerUid.Value, out var heldOwner))
                {
                    int slotIndex = heldSlotIndex.Value;
                    if (slotIndex < heldOwner.Cells.Count)
                    {
                        var cell = heldOwner.Cells[slotIndex];
                        // An empty cell yields 0, which leads to the clear branch. A cell holding
                        // 3 becomes 2, and a cell holding 1 becomes 0 and is cleared.
                        long newValue = cell.IsEmpty ? 0L : cell.Currency.Value - 1L;

                        // Only a concrete InventoryCell is changed here. Any other cell type skips
                        // the spend, the save and the held-item update.
                        if (heldOwner.Cells[slotIndex] is InventoryCell domainCell)
                        {
                            if (newValue > 0)
                            {
                                domainCell.SetCurrency(new CurrencyAmount(resourceNeed, newValue));
                            }
                            else
                            {
                                domainCell.Clear();
                            }

                            // The inventory is saved, then Processed is raised with the owner
                            // inventory Uid.
                            _inventoryRepository.Save();
                            _currencyInventoryService.Processed?.Invoke(ownerUid.Value);

                            // The held item is kept in step with the cell: the same slot and owner
                            // with the reduced count, or cleared once the count reaches 0.
                            if (newValue > 0)
                            {
                                _playerHeldItemService.SetHeldItem(new CurrencyAmount(resourceNeed, newValue), slotIndex, ownerUid.Value);
                            }
                            else
                            {
                                _playerHeldItemService.ClearHeldItem();
                            }
                        }
                    }
                }
            }

            // Выданное блюдо списывается из выхода станции.
            if (station.State.Output.TryGetValue(chosenDish.dishCurrencyId, out var outputAmount)
                && outputAmount > 0)
            {
                // An output of 2 becomes 1. An output of 1 removes the key, so HasAnyReadyDish no
                // longer counts this dish.
                long left = outputAmount - 1L;
                if (left <= 0)
                {
                    station.State.Output.Remove(chosenDish.dishCurrencyId);
                }
                else
                {
                    station.State.Output[chosenDish.dishCurrencyId] = left;
                }
            }

            // Station state is saved after the output change. The signal then carries the player
            // inventory, the dish currency and the slot found earlier.
            _stationFacade.Save();
            _signalBus.Fire(new AutoSelectPickedResourceSignal(playerInventoryUid, chosenDish.dishCurrencyId, dishTargetSlotIndex));
            return true;
        }

        /// <summary>
        /// Builds a per-slot copy of the cell contents, using Empty with 0 for empty cells, so
        /// FindAddedCurrencySlot can compare each slot against it.
        /// </summary>
        private static CurrencyAmount[] CaptureInventorySnapshot(IInventory inventory)
        {
            var snapshot = new CurrencyAmount[inventory.Cells.Count];
            for (int i = 0; i < inventory.Cells.Count; i++)
            {
                var cell = inventory.Cells[i];
                snapshot[i] = cell.IsEmpty
                    ? new CurrencyAmount(Uid.Empty, 0L)
                    : cell.Currency;
            }

            return snapshot;
        }

        /// <summary>
        /// Returns the first slot holding currencyId whose amount is higher than in the snapshot.
        /// Cells past the snapshot's length, or whose snapshot held another currency, count as
        /// previously 0. For example, if slot 2 held 1 dish and now holds 2, it returns 2. If the
        /// dish went into an empty slot 5, it returns 5, provided no earlier slot matched.
        /// </summary>
        private static int? FindAddedCurrencySlot(IInventory inventory, CurrencyAmount[] snapshot, Uid currencyId)
        {
            for (int i = 0; i < inventory.Cells.Count; i++)
            {
                var cell = inventory.Cells[i];
                if (cell.IsEmpty || cell.Currency.Uid != currencyId)
                {
                    continue;
                }

                var before = i < snapshot.Length ? snapshot[i] : new CurrencyAmount(Uid.Empty, 0L);
                var oldValue = before.Uid == currencyId ? before.Value : 0L;
                if (cell.Currency.Value > oldValue)
                {
                    return i;
                }
            }

            return null;
        }
    }
}
