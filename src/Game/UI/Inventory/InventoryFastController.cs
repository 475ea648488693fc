/*
 * Drives a ten-slot hotbar, built with UI Toolkit, for the one inventory chosen by uid. It
 * rebuilds the slot elements from the inventory's first cells when the repository finishes
 * initializing, when the repository reports a change to that inventory, or when the currency
 * service processes it. A selected slot index is kept across rebuilds. While the hotbar is shown,
 * each frame maps number keys to slots. Selecting a slot either equips a weapon through a signal
 * or hands a resource or placeable to the held-item service, and a pickup signal can select a slot
 * without toggling it off. InitializeUI must supply the root and the inventory uid before Show or
 * any rebuild has an effect.
 */
using System;
using System.Collections.Generic;
using Db.Containers;
using Db.Currencies;
using Db.Weapons;
using Game.Core.Uids;
using Game.Currency;
using Game.Inventory;
using Game.Inventory.Abstractions;
using Game.Inventory.Domain;
using Game.Inventory.Signals;
using Game.PlayerHeldItem;
using Game.Weapons.Core;
using Game.Weapons.Signals;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Inventory
{
    using Inventory = Game.Inventory.Domain.Inventory;

    /// <summary>
    /// The DI container calls Initialize, Tick and Dispose, while the UI root arrives separately
    /// through InitializeUI, as InventoryFastView.Start does.
    /// </summary>
    public class InventoryFastController : IInitializable, ITickable, IDisposable
    {
        /// <summary>
        /// Number of cells that are drawn and usable, matching the ten keys that
        /// GetPressedHotbarIndex recognizes (indices 0–9). An inventory with fewer cells shows only
        /// that many; for example, 6 cells gives slots 0–5.
        /// </summary>
        private const int AmountLimit = 10;
        
        private readonly SignalBus _signalBus;
        private readonly IInventoryRepository _inventoryRepository;
        private readonly ICurrencyInventoryService _currencyInventoryService;
        private readonly ICurrenciesBase _currenciesBase;
        private readonly IContainersBase _containersBase;
        private readonly IWeaponsBase _weaponsBase;
        private readonly IPlayerHeldItemService _playerHeldItemService;
        private readonly WeaponController _weaponController;
        
        private VisualElement _root;
        private VisualElement _itemsContainer;
        private VisualTreeAsset _inventoryItemTemplate;
        
        /// <summary>
        /// Index of the slot currently equipped or held, or null when nothing is selected. It
        /// survives CreateItems rebuilds and is dropped once its cell turns empty.
        /// </summary>
        private int? _selectedIndex;
        /// <summary>
        /// Set by Show and Hide; Tick ignores key presses while it is false.
        /// </summary>
        private bool _isShow;
        /// <summary>
        /// Uid of the inventory this hotbar shows; signals and events naming any other inventory
        /// are ignored by comparing against it.
        /// </summary>
        private Uid _inventoryUid;
        
        /// <summary>
        /// Maps each cloned slot element to its cell index; it is cleared and refilled on every
        /// rebuild.
        /// </summary>
        private Dictionary<VisualElement, int> _itemElementToIndex = new();

        public InventoryFastController(
            SignalBus signalBus, 
            IInventoryRepository inventoryRepository,
            ICurrencyInventoryService currencyInventoryService, 
            ICurrenciesBase currenciesBase,
            IContainersBase containersBase,
            IWeaponsBase weaponsBase,
            IPlayerHeldItemService playerHeldItemService,
            WeaponController weaponController)
        {
            _signalBus = signalBus;
            _inventoryRepository = inventoryRepository;
            _currencyInventoryService = currencyInventoryService;
            _currenciesBase = currenciesBase;
            _containersBase = containersBase;
            _weaponsBase = weaponsBase;
            _playerHeldItemService = playerHeldItemService;
            _weaponController = weaponController;
        }

        public void Initialize()
        {
            // The template is loaded before subscribing, so that a rebuild triggered by an event
            // has something to clone. CreateInventoryItem skips every slot while the template is
            // null.
            LoadTemplates();
            
            // Repository initialization rebuilds directly, while the other two handlers first
            // filter by inventory uid.
            _inventoryRepository.Initialized += CreateItems;
            _currencyInventoryService.Processed += OnProcessed;
            _inventoryRepository.Changed += OnInventoryChanged;

            _signalBus.Subscribe<AutoSelectPickedResourceSignal>(OnAutoSelectPickedResource);
        }

        public void Dispose()
        {
            _inventoryRepository.Initialized -= CreateItems;
            _currencyInventoryService.Processed -= OnProcessed;
            _inventoryRepository.Changed -= OnInventoryChanged;
            
            // TryUnsubscribe lets disposal proceed even if the signal subscription is not present.
            _signalBus.TryUnsubscribe<AutoSelectPickedResourceSignal>(OnAutoSelectPickedResource);
        }

        public void InitializeUI(VisualElement root, Uid inventoryUid)
        {
            _root = root;
            _inventoryUid = inventoryUid;
            // Q returns null when no element has this name, and then CreateItems and
            // UpdateSelection return without doing anything.
            _itemsContainer = _root.Q<VisualElement>("inventory-fast-items-container");
        }

        private void LoadTemplates()
        {
            // A missing asset only logs a warning, and the hotbar then stays empty.
            _inventoryItemTemplate = Resources.Load<VisualTreeAsset>("Prefabs/Ui/Inventory/InventoryItem");

            if (_inventoryItemTemplate == null)
            {
                Debug.LogWarning("[InventoryFastController] InventoryItem template not found in Resources");
            }
        }

        /// <summary>
        /// Like OnInventoryChanged, this rebuilds only when the event names the inventory shown
        /// here.
        /// </summary>
        private void OnProcessed(Uid inventoryId)
        {
            // - Is current inventory updated
            if (inventoryId != _inventoryUid)
                return;
            
            // - Update current items
            CreateItems();
        }

        private void OnInventoryChanged(Uid inventoryId)
        {
            // - Is current inventory updated
            if (inventoryId != _inventoryUid)
                return;
            
            // - Update current items
            CreateItems();
        }

        /// <summary>
        /// Does nothing until InitializeUI has set the root. Otherwise it makes the root visible,
        /// rebuilds the slots so they reflect current contents, and enables key handling.
        /// </summary>
        public void Show()
        {
            if (_root != null)
            {
                _root.style.display = DisplayStyle.Flex;
                CreateItems();
                _isShow = true;
            }
        }

        /// <summary>
        /// Only hides the panel and stops Tick from reacting; the selection and the held item are
        /// left as they are.
        /// </summary>
        public void Hide()
        {
            if (_root != null)
            {
                _root.style.display = DisplayStyle.None;
                _isShow = false;
            }
        }

        public void Tick()
        {
            if (!_isShow)
                return;

            // At most one slot is used per frame, because the first matching key in the order
            // 1..9, 0 wins.
            var pressed = GetPressedHotbarIndex();
            if (pressed.HasValue)
            {
                TryUseSlot(pressed.Value);
            }
        }

        /// <summary>
        /// Selects a visible slot holding the picked-up currency. The signal's preferred slot is
        /// used first if it lies within the visible range and holds that currency; otherwise the
        /// lowest-index visible slot holding it is used. If no visible slot matches, the selection
        /// is unchanged.
        /// </summary>
        private void OnAutoSelectPickedResource(AutoSelectPickedResourceSignal signal)
        {
            if (signal.InventoryId != _inventoryUid)
                return;

            Inventory inventory = _inventoryRepository.Get(_inventoryUid);
            if (inventory == null)
                return;

            int visibleSlots = Math.Min(AmountLimit, inventory.Cells.Count);

            if (signal.PreferredSlotIndex.HasValue)
            {
                int preferred = signal.PreferredSlotIndex.Value;
                if (preferred >= 0 && preferred < visibleSlots)
                {
                    IInventoryCell cell = inventory.Cells[preferred];
                    if (!cell.IsEmpty && cell.Currency.Uid.Equals(signal.CurrencyId))
                    {
                        // allowToggle is false so that picking up more of the already selected
                        // resource keeps it selected instead of deselecting it.
                        TryUseSlot(preferred, false);
                        return;
                    }
                }
            }

            for (int i = 0; i < visibleSlots; i++)
            {
                IInventoryCell cell = inventory.Cells[i];
                if (cell.IsEmpty)
                    continue;

                if (!cell.Currency.Uid.Equals(signal.CurrencyId))
                    continue;

                TryUseSlot(i, false);
                return;
            }
        }

        /// <summary>
        /// Maps top-row and keypad digits to slot indices: 1..9 give 0..8, and 0 gives 9, mirroring
        /// the slot labels. GetKeyDown is true only on the frame the key goes down, so holding a
        /// key selects once.
        /// </summary>
        private static int? GetPressedHotbarIndex()
        {
            if (Input.GetKeyDown(KeyCode.Alpha1) || Input.GetKeyDown(KeyCode.Keypad1)) return 0;
            if (Input.GetKeyDown(KeyCode.Alpha2) || Input.GetKeyDown(KeyCode.Keypad2)) return 1;
            if (Input.GetKeyDown(KeyCode.Alpha3) || Input.GetKeyDown(KeyCode.Keypad3)) return 2;
            if (Input.GetKeyDown(KeyCode.Alpha4) || Input.GetKeyDown(KeyCode.Keypad4)) return 3;
            if (Input.GetKeyDown(KeyCode.Alpha5) || Input.GetKeyDown(KeyCode.Keypad5)) return 4;
            if (Input.GetKeyDown(KeyCode.Alpha6) || Input.GetKeyDown(KeyCode.Keypad6)) return 5;
            if (Input.GetKeyDown(KeyCode.Alpha7) || Input.GetKeyDown(KeyCode.Keypad7)) return 6;
            if (Input.GetKeyDown(KeyCode.Alpha8) || Input.GetKeyDown(KeyCode.Keypad8)) return 7;
            if (Input.GetKeyDown(KeyCode.Alpha9) || Input.GetKeyDown(KeyCode.Keypad9)) return 8;
            if (Input.GetKeyDown(KeyCode.Alpha0) || Input.GetKeyDown(KeyCode.Keypad0)) return 9;
            return null;
        }

        /// <summary>
        /// Silently returns for a missing inventory, an index outside the visible slots, an empty
        /// cell, or a currency that the currencies base does not know.
        /// </summary>
        private void TryUseSlot(int index, bool allowToggle = true)
        {
            Inventory inventory = _inventoryRepository.Get(_inventoryUid);
            if (inventory == null)
                return;
                
            int visibleSlots = Math.Min(AmountLimit, inventory.Cells.Count);
            if (index < 0 || index >= visibleSlots)
                return;

            IInventoryCell cell = inventory.Cells[index];
            if (cell.IsEmpty)
                return;
                
            var currencyUid = cell.Currency.Uid;
            if (!_currenciesBase.TryGetCurrency(currencyUid, out var currencyVo))
                return;

            // Pressing the key of the selected slot again deselects it: a weapon is unequipped,
            // the held item is cleared, and every frame is hidden. With allowToggle false this
            // branch is skipped and the slot is selected again.
            if (allowToggle && _selectedIndex.HasValue && _selectedIndex.Value == index)
            {
                if (currencyVo.type == ECurrencyType.Weapon)
                {
                    _weaponController.Unequip();
                }

                _playerHeldItemService.ClearHeldItem();
                _selectedIndex = null;
                UpdateSelection(-1);
                return;
            }

            switch (currencyVo.type)
            {
                case ECurrencyType.Weapon:
                    // The held item is cleared before equipping. If no weapon is found for the
                    // currency, nothing is equipped and _selectedIndex keeps its previous value.
                    _playerHeldItemService.ClearHeldItem();
                    if (_weaponsBase.TryGetWeaponByCurrency(currencyUid, 1, out var weaponUid))
                    {
                        _signalBus.Fire(new EquipWeaponSignal(weaponUid, 1));
                        _selectedIndex = index;
                        UpdateSelection(index);
                    }
                    break;
                case ECurrencyType.Resource:
                // The held-item service receives the cell's currency together with its slot index
                // and inventory uid, and then any weapon is unequipped. Currency types not listed
                // in this switch leave everything unchanged.
                case ECurrencyType.Placeable:
                    _playerHeldItemService.SetHeldItem(cell.Currency, index, _inventoryUid);
                    _weaponController.Unequip();
                    _selectedIndex = index;
                    UpdateSelection(index);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds every slot element from scratch rather than patching them, then reconciles the
        /// stored selection with the new contents. For example, if selected slot 3 was used up and
        /// its cell is now empty, the held item is cleared and no frame is shown; otherwise the
        /// frame is drawn again on slot 3, because fresh elements start with their frames hidden.
        /// </summary>
        private void CreateItems()
        {
            if (_itemsContainer == null)
                return;
                
            Inventory inventory = _inventoryRepository.Get(_inventoryUid);
            if (inventory == null)
                return;
                
            _itemsContainer.Clear();
            _itemElementToIndex.Clear();
            
            int itemsCount = Math.Min(AmountLimit, inventory.Cells.Count);
            
            for (int i = 0; i < itemsCount; i++)
            {
                IInventoryCell cellInfo = inventory.Cells[i];
                CreateInventoryItem(i, cellInfo, inventory);
            }

            if (_selectedIndex.HasValue)
            {
                var cell = inventory.Cells[_selectedIndex.Value];
                if (cell.IsEmpty)
                {
                    _playerHeldItemService.ClearHeldItem();
                    _selectedIndex = null;
                    UpdateSelection(-1);
                }
                else
                {
                    UpdateSelection(_selectedIndex.Value);
                }
            }
        }
        
        /// <summary>
        /// Clones the template, records the element's index, and fills in the icon, the slot number
        /// and either a count or a capacity label. A missing named child is skipped on its own, but
        /// a missing template or a missing "inventory-item" element skips the whole slot.
        /// </summary>
        private void CreateInventoryItem(int index, IInventoryCell cellInfo, Inventory inventory)
        {
            if (_inventoryItemTemplate == null)
                return;
                
            var visualTree = _inventoryItemTemplate.CloneTree();
            VisualElement itemElement = visualTree.Q<VisualElement>("inventory-item");
            
            if (itemElement == null)
                return;
            
            _itemElementToIndex[itemElement] = index;
            
            var itemIcon = itemElement.Q<VisualElement>("item-icon");
            var itemCount = itemElement.Q<Label>("item-count");
            var itemCapacity = itemElement.Q<Label>("item-capacity");
            var selectFrame = itemElement.Q<VisualElement>("item-select-frame");

            // Slot number (1-9, then 0)
            var slotNumberLabel = itemElement.Q<Label>("item-slot-number");
            if (slotNumberLabel != null)
            {
                // Keeps the label equal to the key that selects the slot; index 9 shows 0.
                string slotNumber = index < 9 ? (index + 1).ToString() : "0";
                slotNumberLabel.text = slotNumber;
            }

            // The icon is hidden for empty cells and for currencies that return no sprite.
            if (!cellInfo.IsEmpty && itemIcon != null)
            {
                Sprite sprite = cellInfo.Currency.GetIcon();
                if (sprite != null)
                {
                    InventoryController.SetSpriteAsBackground(itemIcon, sprite);
                    itemIcon.style.display = DisplayStyle.Flex;
                }
                else
                {
                    itemIcon.style.display = DisplayStyle.None;
                }
            }
            else if (itemIcon != null)
            {
                itemIcon.style.display = DisplayStyle.None;
            }

            // Display mode is chosen in order: weapon, then container, then regular. The weapon
            // case only applies when the currency is found in the currencies base.
            if (!cellInfo.IsEmpty && _currenciesBase.TryGetCurrency(cellInfo.Currency.Uid, out var currencyVo) && 
                currencyVo.type == ECurrencyType.Weapon)
            {
                // Weapons: no count, no capacity in fast panel
                if (itemCount != null) itemCount.style.display = DisplayStyle.None;
                if (itemCapacity != null) itemCapacity.style.display = DisplayStyle.None;
            }
            else if (!cellInfo.IsEmpty && _containersBase.HasContainer(cellInfo.Currency.Uid))
            {
                // Container shows capacity instead of count.
                // Capacity comes from the container config entry matching the first child with a non-zero count;
                // otherwise the first configured child capacity is used.
                var container = _containersBase.GetContainer(cellInfo.Currency.Uid);
                // Filled amount reported by the cell; it becomes the left side of the
                // "total/capacity" label.
                int total = cellInfo.GetContainerFillTotal();

                // Stays 0 when the container config lists no child currencies, so the label then
                // reads "total/0".
                int maxCapacity = 0;
                if (container.childCurrencies != null && container.childCurrencies.Length > 0)
                {
                    var childEntries = cellInfo.ContainerChildren;
                    bool foundMatchingType = false;
                    
                    if (childEntries != null && childEntries.Count > 0)
                    {
                        // Example: with children [A: 0, B: 7] and config [A capacity 50, B
                        // capacity 20], A is skipped because its count is 0, B matches, and the
                        // right side of the label becomes 20.
                        for (int i = 0; i < childEntries.Count; i++)
                        {
                            if (childEntries[i].count > 0)
                            {
                                for (int j = 0; j < container.childCurrencies.Length; j++)
                                {
                                    if (container.childCurrencies[j].childCurrencyId == childEntries[i].childCurrencyId)
                                    {
                                        maxCapacity = container.childCurrencies[j].capacity;
                                        foundMatchingType = true;
                                        break;
                                    }
                                }
                                // Leaves the outer loop on the first match. A non-empty child
                                // whose id is not in the config is passed over and the search
                                // continues.
                                if (foundMatchingType)
                                    break;
                            }
                        }
                    }
                    
                    if (!foundMatchingType)
                    {
                        maxCapacity = container.childCurrencies[0].capacity;
                    }
                }

                if (itemCapacity != null)
                {
                    itemCapacity.text = $"{total}/{maxCapacity}";
                    itemCapacity.style.display = DisplayStyle.Flex;
                }

                if (itemCount != null) itemCount.style.display = DisplayStyle.None;
            }
            else
            {
                // Regular items show count instead of capacity
                if (itemCount != null)
                {
                    // The value is truncated to int, and a result of zero or less hides the label
                    // rather than showing "0".
                    var value = (int)cellInfo.Currency.Value;
                    itemCount.text = value > 0 ? value.ToString() : "";
                    itemCount.style.display = value > 0 ? DisplayStyle.Flex : DisplayStyle.None;
                }
                if (itemCapacity != null) itemCapacity.style.display = DisplayStyle.None;
            }

            // Frames start hidden; UpdateSelection turns the selected one on after the rebuild.
            if (selectFrame != null)
            {
                selectFrame.style.display = DisplayStyle.None;
            }

            // The cloned tree root, not itemElement, is added to the container, so UpdateSelection
            // finds slots with a descendant query by name.
            _itemsContainer.Add(visualTree);
        }

        /// <summary>
        /// Matches the selection by the position of each "inventory-item" element in the query
        /// results, which follow the order in which CreateItems added the slots. Passing -1 clears
        /// every frame and removes the selected class.
        /// </summary>
        private void UpdateSelection(int selectedIndex)
        {
            if (_itemsContainer == null)
                return;
                
            var itemElements = _itemsContainer.Query<VisualElement>("inventory-item").ToList();
            for (int i = 0; i < itemElements.Count; i++)
            {
                var itemElement = itemElements[i];
                var selectFrame = itemElement.Q<VisualElement>("item-select-frame");
                
                // The style class is toggled only for slots that have a frame element, since both
                // changes sit inside this check.
                if (selectFrame != null)
                {
                    if (i == selectedIndex && selectedIndex >= 0)
                    {
                        selectFrame.style.display = DisplayStyle.Flex;
                        itemElement.AddToClassList("inventory-item-selected");
                    }
                    else
                    {
                        selectFrame.style.display = DisplayStyle.None;
                        itemElement.RemoveFromClassList("inventory-item-selected");
                    }
                }
            }
        }
    }
}
