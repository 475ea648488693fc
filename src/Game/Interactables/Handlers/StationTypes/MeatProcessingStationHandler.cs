/*
 * Handles interactions with meat-processing stations and tracks where the single vacuum currently
 * is. Initialize must run first: it resolves the vacuum's currency and weapon Uids, subscribes to
 * weapon-equip signals, and clears any station flag that conflicts with a vacuum found in the
 * player inventory. On interaction, a vacuum held as an item or equipped as a weapon is installed
 * into the station. Installing removes the vacuum from its inventory cell and moves its stored
 * briquettes into the player inventory. With no vacuum carried, a station that already has one
 * opens the recycling and inventory windows. Equipping the vacuum weapon clears the flag on a
 * meat-processing station, and each station-state change is persisted through StationFacade.Save.
 */
namespace Game.Interactables.Handlers.StationTypes
{
    using System.Threading.Tasks;

    using UnityEngine;

    using global::Core.IdMapping;
    using Zenject;
    using Db.Containers;
    using Db.Stations;
    using Db.Weapons;
    using Game.Characters.Interfaces;
    using Game.Core.Uids;
    using Game.Currency;
    using Game.Interactables.Data;
    using Game.Interactables.Impls;
    using Game.Inventory;
    using Game.Inventory.Abstractions;
    using Game.Inventory.Domain;
    using Game.PlayerHeldItem;
    using Game.UI.Inventory;
    using Game.UI.Hud;
    using Game.UI.MeatRecycling;
    using Game.Weapons.Core;
    using Game.Weapons.Signals;
    using Game.Stations;
    using System.Linq;

    /// <summary>
    /// Обработчик станции переработки мяса (MeatProcessing)
    /// Читает данные из StationInteractable и устанавливает пылесос при первом взаимодействии
    /// </summary>
    public class MeatProcessingStationHandler : IStationTypeHandler, Zenject.IInitializable, System.IDisposable
    {
        /// <summary>
        /// Currency id of the vacuum. Initialize maps it to _vacuumCurrencyUid, and every vacuum
        /// check in the class compares against that Uid. The player inventory id "INV_Player" is
        /// mapped inline wherever it is needed.
        /// </summary>
        private const string VACUUM_CURRENCY_ID = "C_Vacuum";
        private readonly SignalBus _signalBus;
        private readonly StationFacade _stationFacade;
        private readonly IPlayerHeldItemService _playerHeldItemService;
        private readonly IInventoryService _inventoryService;
        private readonly IInventoryRepository _inventoryRepository;
        private readonly ICurrencyInventoryService _currencyInventoryService;
        private readonly IContainersBase _containersBase;
        /// <summary>
        /// Lazy so the weapon controller is resolved only on first .Value access inside Handle and
        /// InstallVacuum, not at construction; a resolution error there lands in Handle's catch.
        /// </summary>
        private readonly LazyInject<WeaponController> _weaponController;
        private readonly IWeaponsBase _weaponsBase;
        private readonly MeatRecyclingView _meatRecyclingView;
        private readonly MeatRecyclingController _meatRecyclingController;
        private readonly InventoryController _inventoryController;
        private readonly IStationsBase _stationsBase;
        /// <summary>
        /// Both Uids are filled in Initialize. If the weapon lookup fails, _vacuumWeaponUid keeps
        /// its default; Handle then skips the weapon check when it equals Uid.Empty.
        /// </summary>
        private Uid _vacuumCurrencyUid;
        private Uid _vacuumWeaponUid;

        /// <summary>
        /// Station type this handler declares it serves.
        /// </summary>
        public EStationType HandledStationType => EStationType.MeatProcessing;

        /// <summary>
        /// Only stores dependencies; no lookups or subscriptions happen until Initialize.
        /// </summary>
        public MeatProcessingStationHandler(
            SignalBus signalBus,
            StationFacade stationFacade,
            IPlayerHeldItemService playerHeldItemService,
            IInventoryService inventoryService,
            IInventoryRepository inventoryRepository,
            ICurrencyInventoryService currencyInventoryService,
            IContainersBase containersBase,
            LazyInject<WeaponController> weaponController,
            IWeaponsBase weaponsBase,
            MeatRecyclingView meatRecyclingView,
            MeatRecyclingController meatRecyclingController,
            InventoryController inventoryController,
            IStationsBase stationsBase)
        {
            _signalBus = signalBus;
            _stationFacade = stationFacade;
            _playerHeldItemService = playerHeldItemService;
            _inventoryService = inventoryService;
            _inventoryRepository = inventoryRepository;
            _currencyInventoryService = currencyInventoryService;
            _containersBase = containersBase;
            _weaponController = weaponController;
            _weaponsBase = weaponsBase;
            _meatRecyclingView = meatRecyclingView;
            _meatRecyclingController = meatRecyclingController;
            _inventoryController = inventoryController;
            _stationsBase = stationsBase;
        }

        /// <summary>
        /// The Uids are resolved before subscribing and reconciling because OnWeaponEquipped and
        /// ReconcileVacuumStations both compare against them.
        /// </summary>
        public void Initialize()
        {
            // Получаем [Core] Uid пылесоса через централизованную систему маппинга
            _vacuumCurrencyUid = UidMappingService.GetOrCreateUid(VACUUM_CURRENCY_ID);
            
            // Находим Uid оружия пылесоса
            if (_weaponsBase.TryGetWeaponByCurrency(_vacuumCurrencyUid, 1, out var vacuumWeaponUid))
            {
                _vacuumWeaponUid = vacuumWeaponUid;
                Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Uid оружия пылесоса: {_vacuumWeaponUid}");
            }
            else
            {
                Debug.LogWarning($"[{nameof(MeatProcessingStationHandler)}] Не удалось найти оружие пылесоса по валюте {_vacuumCurrencyUid}");
            }
            
            // Подписываемся на сигнал экипировки оружия
            _signalBus.Subscribe<EquipWeaponSignal>(OnWeaponEquipped);

            // Runs once per initialization, after the vacuum Uids are known.
            ReconcileVacuumStations();
            
            Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Инициализирован, Uid валюты пылесоса: {_vacuumCurrencyUid}");
        }

        /// <summary>
        /// Treats a vacuum cell in the player inventory as proof that no station holds it. Example:
        /// the vacuum is in slot 3 and station A has HasVacuum true, so A is set to false and the
        /// stations are saved.
        /// </summary>
        private void ReconcileVacuumStations()
        {
            // Если пылесос находится в инвентаре игрока, то он не должен быть установлен ни в одной станции переработки.
            // Это гарантирует консистентность state при старте сцены/после сохранений.
            var playerInventoryUid = UidMappingService.GetOrCreateUid("INV_Player");

            // Without a player inventory the method returns before any station is touched or
            // saved.
            if (!_inventoryService.TryGetInventory(playerInventoryUid, out var playerInventory))
                return;

            bool hasVacuumInInventory = false;
            // Empty cells are skipped before Currency is read; the scan stops at the first vacuum
            // cell.
            for (int i = 0; i < playerInventory.Cells.Count; i++)
            {
                var cell = playerInventory.Cells[i];
                if (cell.IsEmpty)
                    continue;

                if (cell.Currency.Uid == _vacuumCurrencyUid)
                {
                    hasVacuumInInventory = true;
                    break;
                }
            }

            // If the vacuum is not in the inventory, station flags are trusted as they are.
            if (!hasVacuumInInventory)
                return;

            // The station list is copied before the loop modifies station state.
            var stations = _stationFacade.GetAll().ToList();
            foreach (var station in stations)
            {
                // Station type comes from the station database by StationId; stations the database
                // returns null for are skipped.
                var stationVo = _stationsBase.GetStation(station.StationId);
                if (stationVo == null || stationVo.type != EStationType.MeatProcessing)
                    continue;
                if (!station.State.HasVacuum)
                    continue;

                station.SetHasVacuum(false);
            }

            // Save runs whenever a vacuum was found in the inventory, even if no flag changed.
            _stationFacade.Save();
        }

        public void Dispose()
        {
            // TryUnsubscribe does not throw if the subscription is absent, for example when
            // Initialize never ran.
            _signalBus.TryUnsubscribe<EquipWeaponSignal>(OnWeaponEquipped);
        }

        /// <summary>
        /// Checks run in priority order: vacuum held as an item, then vacuum equipped as a weapon,
        /// then an installed vacuum that opens the window, else false. Example: holding the vacuum
        /// at a station that already has one installs it again rather than opening the window. Any
        /// exception is logged and turns into false.
        /// </summary>
        public async Task<bool> Handle(InteractionData interactionData, ICharacter character, IStation station)
        {
            Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Взаимодействие со станцией {interactionData.Name}");
            Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Uid пылесоса (ожидаемый): {_vacuumCurrencyUid}");

            try
            {
                var weaponController = _weaponController.Value;
                Debug.Log($"[{nameof(MeatProcessingStationHandler)}] HasHeldItem: {_playerHeldItemService.HasHeldItem}");
                Debug.Log($"[{nameof(MeatProcessingStationHandler)}] HasWeapon: {weaponController.HasWeapon}, CurrentWeaponUid: {weaponController.CurrentWeaponUid}");
                
                // Проверяем, есть ли пылесос в руках как единица валюты (ресурс C_Vacuum)
                bool hasVacuumInHands = false;
                // A held item counts only if HasHeldItem is true and HeldItem has a value whose
                // Uid is the vacuum currency Uid.
                if (_playerHeldItemService.HasHeldItem)
                {
                    var heldItem = _playerHeldItemService.HeldItem;
                    Debug.Log($"[{nameof(MeatProcessingStationHandler)}] HeldItem.HasValue: {heldItem.HasValue}");
                    if (heldItem.HasValue)
                    {
                        Debug.Log($"[{nameof(MeatProcessingStationHandler)}] HeldItem.Uid: {heldItem.Value.Uid}, Value: {heldItem.Value.Value}");
                        Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Сравнение Uid: {heldItem.Value.Uid} == {_vacuumCurrencyUid} = {heldItem.Value.Uid == _vacuumCurrencyUid}");
                        if (heldItem.Value.Uid == _vacuumCurrencyUid)
                        {
                            Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Пылесос найден в руках как ресурс");
                            hasVacuumInHands = true;
                        }
                    }
                }

                // Проверяем, есть ли пылесос экипирован как оружие
                bool hasVacuumInWeapon = false;
                // Runs only if the hands check failed. The Uid.Empty guard keeps an unresolved
                // weapon Uid from matching.
                if (!hasVacuumInHands && weaponController.HasWeapon && _vacuumWeaponUid != Uid.Empty)
                {
                    if (weaponController.CurrentWeaponUid == _vacuumWeaponUid)
                    {
                        Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Пылесос экипирован как оружие");
                        hasVacuumInWeapon = true;
                    }
                }

                // Если пылесос найден в руках или экипирован как оружие - устанавливаем в станцию
                if (hasVacuumInHands || hasVacuumInWeapon)
                {
                    Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Пылесос найден, устанавливаем в станцию");
                    return await InstallVacuum(station);
                }

                Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Пылесос не найден ни в руках, ни экипирован");
                
                // Если пылесос установлен - открываем окно переработки
                Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Проверка HasVacuum: {station.State.HasVacuum}");
                // Reached only when no vacuum is carried, so the installed flag decides whether
                // the recycling UI opens.
                if (station.State.HasVacuum)
                {
                    Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Пылесос установлен, открываем окно переработки");
                    return await OpenProcessingWindow(interactionData);
                }

                // No carried or installed vacuum, so the interaction reports false.
                Debug.LogWarning($"[{nameof(MeatProcessingStationHandler)}] Пылесос не установлен, окно не открывается");

                // Если ничего не найдено - возвращаем false
                return false;
            }
            catch (System.Exception ex)
            {
                // Also catches exceptions from the awaited InstallVacuum and OpenProcessingWindow.
                Debug.LogError($"[{nameof(MeatProcessingStationHandler)}] Ошибка обработки взаимодействия: {ex.Message}\n{ex.StackTrace}");
                return false;
            }
        }

        private async Task<bool> InstallVacuum(IStation station)
        {
            Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Установка пылесоса в станцию {station.StationId}");
            // The station flag is set before the vacuum is removed from its source and stays set
            // even if removal or the briquette transfer fails.
            Debug.Log($"[{nameof(MeatProcessingStationHandler)}] До SetHasVacuum: HasVacuum = {station.State.HasVacuum}");

            // Устанавливаем HasVacuum в true
            station.SetHasVacuum(true);
            Debug.Log($"[{nameof(MeatProcessingStationHandler)}] После SetHasVacuum: HasVacuum = {station.State.HasVacuum}");
            
            // removedFromInventory reports that the vacuum cell was actually emptied.
            // transferSucceeded reports that every briquette reached the player inventory.
            bool removedFromInventory = false;
            bool transferSucceeded = false;
            
            // Удаляем пылесос из инвентаря или оружия
            var ownerUid = _playerHeldItemService.OwnerInventoryUid;
            var slotIndex = _playerHeldItemService.HeldSlotIndex;
            
            Debug.Log($"[{nameof(MeatProcessingStationHandler)}] OwnerInventoryUid: {ownerUid}, SlotIndex: {slotIndex}");
            
            // The held slot is usable only when both the owner inventory and the slot index are
            // known; otherwise the equipped-weapon path is tried.
            if (ownerUid != null && slotIndex != null)
            {
                Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Удаляем предмет из инвентаря: inventory={ownerUid.Value}, slot={slotIndex.Value}");
                
                // Пылесос в инвентаре - удаляем
                transferSucceeded = TransferBriquettesFromCell(ownerUid.Value, slotIndex.Value, out removedFromInventory);

                Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Очищаем предмет из рук");
                // The held item is cleared whatever the transfer result was.
                _playerHeldItemService.ClearHeldItem();
            }
            else
            {
                // Проверяем, экипирован ли пылесос
                var weaponController = _weaponController.Value;
                // Equipped path: the weapon form carries no slot index, so the matching cell must
                // be found by scanning the player inventory.
                if (weaponController.HasWeapon && weaponController.CurrentWeaponUid == _vacuumWeaponUid)
                {
                    Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Пылесос экипирован как оружие, ищем слот в инвентаре");
                    
                    // Ищем слот с пылесосом в инвентаре игрока
                    var playerUid = UidMappingService.GetOrCreateUid("INV_Player");
                    if (_inventoryService.TryGetInventory(playerUid, out var inventory))
                    {
                        // Only the first vacuum cell is transferred.
                        for (int i = 0; i < inventory.Cells.Count; i++)
                        {
                            var cell = inventory.Cells[i];
                            if (!cell.IsEmpty && cell.Currency.Uid == _vacuumCurrencyUid)
                            {
                                Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Найден слот {i} с пылесосом, удаляем");
                                transferSucceeded = TransferBriquettesFromCell(playerUid, i, out removedFromInventory);
                                break;
                            }
                        }

                        if (!removedFromInventory)
                        {
                            Debug.LogWarning($"[{nameof(MeatProcessingStationHandler)}] Пылесос экипирован, но не найден в инвентаре!");
                        }
                    }
                    else
                    {
                        Debug.LogWarning($"[{nameof(MeatProcessingStationHandler)}] Не удалось получить инвентарь игрока!");
                    }

                    Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Снимаем оружие пылесос");
                    // The weapon is unequipped even when no vacuum cell was found in the
                    // inventory.
                    weaponController.Unequip();
                }
                else
                {
                    // Neither source matched, so nothing is removed, yet the station keeps its
                    // flag and true is still returned.
                    Debug.LogWarning($"[{nameof(MeatProcessingStationHandler)}] Не удалось определить источник пылесоса для удаления!");
                }
            }
            
            Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Предмет удален из инвентаря: {removedFromInventory}");

            // Transfer problems are only logged; InstallVacuum still reports success.
            if (!transferSucceeded)
                Debug.LogWarning($"[{nameof(MeatProcessingStationHandler)}] Не удалось перенести брикеты из пылесоса перед установкой!");

            // Сохраняем состояние станций
            Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Сохраняем состояние станции");
            // Persists the HasVacuum flag set above.
            _stationFacade.Save();

            // Yield keeps the method asynchronous before returning true.
            await Task.Yield();
            return true;
        }

        /// <summary>
        /// Maps the interaction Id to a station Uid and binds the recycling controller to it before
        /// the view is shown. Returns false only when the view or the controller is null. Once past
        /// those checks, an exception is logged and true is still returned.
        /// </summary>
        private async Task<bool> OpenProcessingWindow(InteractionData interactionData)
        {
            Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Открытие окна переработки");

            try
            {
                // Получаем Uid станции
                var stationUid = UidMappingService.GetOrCreateUid(interactionData.Id);
                
                // Проверяем наличие окна переработки
                if (_meatRecyclingView == null)
                {
                    // The view is an injected dependency; null here means nothing was bound for
                    // it.
                    Debug.LogError($"[{nameof(MeatProcessingStationHandler)}] MeatRecyclingView не найден в сцене! Убедитесь, что GameObject с MeatRecyclingView добавлен в сцену.");
                    await Task.Yield();
                    return false;
                }

                if (_meatRecyclingController == null)
                {
                    Debug.LogError($"[{nameof(MeatProcessingStationHandler)}] MeatRecyclingController не найден!");
                    await Task.Yield();
                    return false;
                }

                // Инициализируем контроллер с процессором станции СИНХРОННО
                _meatRecyclingController.InitializeWithStation(stationUid);
                
                // Показываем окно переработки
                _meatRecyclingView.Show();
                
                // Показываем окно инвентаря
                if (_inventoryController != null)
                {
                    // The inventory window opens alongside recycling when a controller is
                    // available; null simply skips it.
                    _inventoryController.Show();
                }

                Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Окно переработки открыто для станции {stationUid}");
            }
            catch (System.Exception ex)
            {
                Debug.LogError($"[{nameof(MeatProcessingStationHandler)}] Ошибка при открытии окна переработки: {ex.Message}\n{ex.StackTrace}");
            }

            // Reached both after a successful open and after a logged exception.
            await Task.Yield();
            return true;
        }

        /// <summary>
        /// Обработчик сигнала экипировки оружия
        /// Снимает пылесос со станции, когда игрок экипирует его как оружие
        /// </summary>
        private void OnWeaponEquipped(EquipWeaponSignal signal)
        {
            // Проверяем, это ли наш пылесос
            if (signal.Id != _vacuumWeaponUid)
                return;

            // Находим установленный пылесос и снимаем его
            var allStations = _stationFacade.GetAll().ToList();
            // Reached only for the vacuum weapon's Uid. Unlike ReconcileVacuumStations, the
            // station type here is read from the StationInteractable found for the station, and
            // stations without one are skipped. The loop breaks after the first match, so at most
            // one station is cleared.
            foreach (var station in allStations)
            {
                if (!station.State.HasVacuum)
                    continue;

                // Получаем StationInteractable для станции
                var interactable = Game.Interactables.Impls.StationInteractable.GetByStation(station);
                if (interactable == null)
                    continue;

                if (interactable.StationType != EStationType.MeatProcessing)
                    continue;

                // Снимаем пылесос со станции
                RemoveVacuum(station);
                break; // Пылесос только один, сразу выходим
            }
        }

        /// <summary>
        /// Снимает пылесос со станции
        /// </summary>
        private void RemoveVacuum(IStation station)
        {
            // Clears the flag and saves; it does not put a vacuum back into any inventory.
            Debug.Log($"[{nameof(MeatProcessingStationHandler)}] Снятие пылесоса со станции {station.StationId}");

            // Устанавливаем HasVacuum в false
            station.SetHasVacuum(false);

            // Сохраняем состояние станций
            _stationFacade.Save();
        }

        /// <summary>
        /// Переносит накопленные брикеты из пылесоса в инвентарь игрока и удаляет ячейку с пылесосом.
        /// </summary>
        private bool TransferBriquettesFromCell(Uid inventoryUid, int slotIndex, out bool removedItem)
        {
            // Returns whether all briquettes reached the player inventory. removedItem tells the
            // caller whether the vacuum cell ended up removed. Example: with an invalid slot, both
            // the return value and removedItem are false and nothing changes.
            removedItem = false;

            if (!_inventoryService.TryGetInventory(inventoryUid, out var inventory))
            {
                Debug.LogWarning($"[{nameof(MeatProcessingStationHandler)}] Не удалось получить инвентарь {inventoryUid} для переноса брикетов");
                return false;
            }

            // Valid slots run from 0 to Cells.Count - 1.
            if (slotIndex < 0 || slotIndex >= inventory.Cells.Count)
            {
                Debug.LogWarning($"[{nameof(MeatProcessingStationHandler)}] Некорректный индекс слота {slotIndex} при переносе брикетов");
                return false;
            }

            IInventoryCell cell = inventory.Cells[slotIndex];

            // Если дочерних валют нет, просто удаляем ячейку
            if (cell.IsEmpty || cell.ContainerChildren == null || cell.ContainerChildren.Count == 0)
            {
                // With no children the result is true even if RemoveItem fails; removedItem then
                // stays false. The (0, 0) capacity signal resets the vacuum HUD.
                if (_inventoryService.RemoveItem(inventoryUid, slotIndex))
                {
                    removedItem = true;
                    // Фиксируем пустое состояние иконки сразу после удаления
                    _signalBus.Fire(new UpdateVacuumContainerCapacitySignal(0, 0));
                }
                return true;
            }

            // Briquettes always go to the player inventory, even when the vacuum sat in another
            // inventory.
            Uid playerInventoryUid = UidMappingService.GetOrCreateUid("INV_Player");

            bool anyAdded = false;
            bool addFailed = false;
            // anyAdded: at least one pack was delivered. addFailed: some add was refused.
            // removedExtras: there was at least one child with a positive count.
            bool removedExtras = false; // дети были >0

            // The vacuum Uid and a copy of the children are taken before the cell is changed,
            // because removal and SetContainerChildren(null) alter the cell.
            Uid vacuumCurrencyUid = cell.Currency.Uid;
            var childrenSnapshot = new System.Collections.Generic.List<ContainerChildEntry>(cell.ContainerChildren);

            // Удаляем пылесос до возврата (чтобы ячейка освободилась)
            if (!_inventoryService.RemoveItem(inventoryUid, slotIndex))
            {
                Debug.LogWarning($"[{nameof(MeatProcessingStationHandler)}] Не удалось удалить пылесос из инвентаря {inventoryUid}, слот {slotIndex}");
                return false;
            }
            // From here the vacuum is out of the cell, so every early path must either deliver the
            // contents or restore them below.
            removedItem = true;
            // Начинка переносится, а не копируется: иначе следующий пылесос в этой ячейке получит её снова
            cell.SetContainerChildren(null);

            // После удаления пылесоса сбрасываем статус вместимости, чтобы HUD не оставался в состоянии FULL
            _signalBus.Fire(new UpdateVacuumContainerCapacitySignal(0, 0));

            // Получаем описание контейнера пылесоса
            _containersBase.TryGetContainer(vacuumCurrencyUid, out var containerVo);

            // Переносим брикеты с учётом currencyPerAdd (раздуваем обратно до исходного значения)
            for (int i = 0; i < childrenSnapshot.Count; i++)
            {
                var child = childrenSnapshot[i];
                // count is a number of packs, not currency units.
                int remaining = child.count;
                if (remaining <= 0)
                    continue;

                removedExtras = true;

                // Pack size comes from the container description. A missing container, a missing
                // child entry or a value below 1 gives 1. Example: count 3 with currencyPerAdd 5
                // makes three AddCurrency calls of 5 units, 15 units in total.
                var childCurrency = containerVo?.childCurrencies?.FirstOrDefault(cc => cc.childCurrencyId == child.childCurrencyId);
                int currencyPerAdd = Mathf.Max(1, childCurrency?.currencyPerAdd ?? 1);

                // Each successful add delivers one pack and lowers remaining by one.
                while (remaining > 0)
                {
                    var addAmount = new CurrencyAmount(child.childCurrencyId, currencyPerAdd);
                    if (_currencyInventoryService.AddCurrency(playerInventoryUid, addAmount))
                    {
                        anyAdded = true;
                        remaining--; // вычитаем одну "упаковку" единиц валюты
                    }
                    else
                    {
                        Debug.LogWarning($"[{nameof(MeatProcessingStationHandler)}] Не удалось добавить {child.childCurrencyId} x{currencyPerAdd} (осталось {remaining}) в инвентарь игрока");
                        addFailed = true;
                        // After the first failed add, the rest of this child is left for the
                        // vacuum and the loop moves on to the next child.
                        break;
                    }
                }

                // Сохраняем остаток (если не удалось добавить всё)
                child.count = remaining;
                // The undelivered count is written back into the snapshot, which then holds only
                // what was not delivered.
                childrenSnapshot[i] = child;
            }

            // Что не поместилось, не теряется: пылесос возвращается в свою ячейку с остатком, а то,
            // что успело лечь в эту ячейку, снова уходит в него.
            if (addFailed && cell is InventoryCell vacuumCell)
            {
                // Restores the vacuum. If a delivered briquette landed in the freed slot, its
                // units are converted back to packs and added to that child. Example: 10 units
                // with currencyPerAdd 5 adds 2 packs.
                if (!vacuumCell.IsEmpty)
                {
                    int landed = childrenSnapshot.FindIndex(c => c.childCurrencyId == vacuumCell.Currency.Uid);
                    var landedCurrency = containerVo?.childCurrencies?.FirstOrDefault(cc => cc.childCurrencyId == vacuumCell.Currency.Uid);
                    childrenSnapshot[landed] = new ContainerChildEntry(vacuumCell.Currency.Uid,
                        childrenSnapshot[landed].count + (int)(vacuumCell.Currency.Value / Mathf.Max(1, landedCurrency?.currencyPerAdd ?? 1)));
                }

                // The cell again holds one vacuum with the leftover children. It is saved and
                // listeners are notified through Processed, and removedItem is reset to false.
                vacuumCell.SetCurrency(new CurrencyAmount(vacuumCurrencyUid, 1));
                vacuumCell.SetContainerChildren(childrenSnapshot);
                _inventoryRepository.Save();
                _currencyInventoryService.Processed?.Invoke(inventoryUid);
                removedItem = false;
            }

            // Only zero-count children means there was nothing to deliver, which counts as
            // success.
            if (!removedExtras)
                return true; // не было брикетов, успех

            // True only if at least one pack was delivered and no add was refused.
            return anyAdded && !addFailed;
        }
    }
}
