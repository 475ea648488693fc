/*
 * Renders the cells of one inventory, chosen by a Uid, into a UI Toolkit panel and handles
 * drag-and-drop between those cells. Each cell gets a clone of an item template that shows its
 * icon, hotkey number, and either a stack count or a container's fill and capacity. Zenject calls
 * Initialize to load the template and subscribe to currency processing. InitializeUI must then
 * bind the root and inventory Uid, because most methods return early while those are missing.
 * Every change clears and rebuilds all shown cells, and drag actions end by asking the inventory
 * service to merge, move, swap or remove before rebuilding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Db.Containers;
using Db.Currencies;
using FMODUnity;
using Game.Audio;
using Game.Core.Uids;
using Game.Currency;
using Game.Inventory;
using Game.Inventory.Abstractions;
using Game.Inventory.Domain;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Inventory
{
    public class InventoryController : IInitializable, IDisposable
    {
        private readonly IInventoryService _inventoryService;
        private readonly ICurrencyInventoryService _currencyInventoryService;
        private readonly IContainersBase _containersBase;
        private readonly ICurrenciesBase _currenciesBase;
        private readonly IUiWindowStateService _uiWindowStateService;

        private VisualElement _root;
        private VisualElement _inventoryItemsContainer;
        private Button _closeButton;
        private VisualElement _dragIcon;

        private VisualTreeAsset _inventoryItemTemplate;

        /// <summary>
        /// Cell index of the active drag, or null when none is active. OnBeginDrag sets it and only
        /// EndDrag clears it.
        /// </summary>
        private int? _draggedItemIndex;
        /// <summary>
        /// Keys are the inner "inventory-item" elements of the current build, not their template
        /// wrappers. The map is cleared on each rebuild, so elements from an earlier build stop
        /// resolving to an index.
        /// </summary>
        private Dictionary<VisualElement, int> _itemElementToIndex = new Dictionary<VisualElement, int>();
        /// <summary>
        /// Hit-test list for FindItemElementAtPosition. It is replaced after each rebuild rather
        /// than updated in place.
        /// </summary>
        private List<VisualElement> _cachedItems = new List<VisualElement>();

        /// <summary>
        /// Tracks whether Opened was raised without a matching Closed, so repeated Show or Hide
        /// calls don't raise the events again.
        /// </summary>
        private bool _isVisible;
        /// <summary>
        /// Only this inventory is shown; processing events for other Uids are ignored.
        /// </summary>
        private Uid _inventoryUid;

        public int? CurrentDraggedItemIndexInstance => _draggedItemIndex;

        public event Action Opened;
        public event Action Closed;

        public InventoryController(
            IInventoryService inventoryService,
            IContainersBase containersBase,
            ICurrencyInventoryService currencyInventoryService,
            ICurrenciesBase currenciesBase,
            IUiWindowStateService uiWindowStateService)
        {
            _inventoryService = inventoryService;
            _containersBase = containersBase;
            _currencyInventoryService = currencyInventoryService;
            _currenciesBase = currenciesBase;
            _uiWindowStateService = uiWindowStateService;
        }

        /// <summary>
        /// Loads the template before subscribing, so a rebuild triggered by Processed can clone
        /// items. If the template is missing, CreateInventoryItem returns early and cells render
        /// nothing.
        /// </summary>
        public void Initialize()
        {
            LoadTemplates();
            _currencyInventoryService.Processed += OnProcessed;
        }

        public void Dispose()
        {
            _currencyInventoryService.Processed -= OnProcessed;
        }

        /// <summary>
        /// Elements are looked up by name. A missing element leaves its field null, and the rest of
        /// the class checks for that before use.
        /// </summary>
        public void InitializeUI(VisualElement root, Uid inventoryUid)
        {
            _root = root;
            _inventoryUid = inventoryUid;

            var window = _root.Q<VisualElement>("inventory-window");
            _inventoryItemsContainer = _root.Q<VisualElement>("inventory-items-container");
            _closeButton = _root.Q<Button>("close-button");
            _dragIcon = _root.Q<VisualElement>("drag-icon");

            if (_dragIcon != null)
            {
                // The icon starts hidden and absolutely positioned, so moving it later with left
                // and top does not shift the layout of the items. BringToFront moves it after its
                // siblings so it draws over them.
                _dragIcon.style.display = DisplayStyle.None;
                _dragIcon.style.position = Position.Absolute;
                _dragIcon.BringToFront();
            }

            if (_closeButton != null)
            {
                _closeButton.clicked += OnCloseClicked;
            }
        }

        private void LoadTemplates()
        {
            _inventoryItemTemplate =
                Resources.Load<VisualTreeAsset>("Prefabs/Ui/Inventory/InventoryItem");
            if (_inventoryItemTemplate == null)
            {
                Debug.LogWarning(
                    $"[{nameof(InventoryController)}] InventoryItem template not found in Resources");
            }
        }
        
        /// <summary>
        /// Raised by the currency inventory service for any inventory. This controller rebuilds
        /// only when the Uid matches the one bound in InitializeUI.
        /// </summary>
        private void OnProcessed(Uid inventoryId)
        {
            if (inventoryId != _inventoryUid)
            {
                return;
            }
            
            CreateItems();
        }

        public void RefreshInventory()
        {
            CreateItems();
        }

        /// <summary>
        /// Does nothing until InitializeUI has found the items container and the inventory service
        /// knows the bound Uid. Otherwise it replaces every item element and its index mapping.
        /// </summary>
        private void CreateItems()
        {
            if (_inventoryItemsContainer == null || !_inventoryService.TryGetInventory(_inventoryUid, out var inventory))
            {
                return;
            }

            _inventoryItemsContainer.Clear();
            _itemElementToIndex.Clear();

            // At most 25 cells are shown. An inventory with 40 cells shows indices 0 to 24, and
            // one with 10 cells shows all 10.
            var capacity = Math.Min(25, inventory.Cells.Count);

            for (var i = 0; i < capacity; i++)
            {
                var cellInfo = inventory.Cells[i];
                CreateInventoryItem(i, cellInfo);
            }

            // Queried only after all cells have been added, so the cache matches this build.
            _cachedItems = _inventoryItemsContainer.Query<VisualElement>("inventory-item").ToList();
        }

        private void CreateInventoryItem(int index, IInventoryCell cellInfo)
        {
            if (_inventoryItemTemplate == null)
            {
                return;
            }

            // CloneTree returns a wrapper container. The map keys the inner item element, while
            // the wrapper is what gets added to the items container.
            var templateContainer = _inventoryItemTemplate.CloneTree();
            VisualElement itemElement = templateContainer.Q<VisualElement>("inventory-item");
            if (itemElement == null)
            {
                return;
            }

            _itemElementToIndex[itemElement] = index;

            VisualElement itemIcon = itemElement.Q<VisualElement>("item-icon");
            Label itemCount = itemElement.Q<Label>("item-count");
            Label itemCapacity = itemElement.Q<Label>("item-capacity");
            VisualElement itemSelectFrame = itemElement.Q<VisualElement>("item-select-frame");
            Label itemSlotNumber = itemElement.Q<Label>("item-slot-number");

            if (itemSlotNumber != null)
            {
                // Hotkey labels follow keyboard order. Indices 0–8 show "1"–"9", index 9 shows
                // "0", and index 10 and above hide the label; index 4, for example, shows "5".
                if (index < 10)
                {
                    var slotNumber = index < 9 ? (index + 1).ToString() : "0";
                    itemSlotNumber.text = slotNumber;
                    itemSlotNumber.style.display = DisplayStyle.Flex;
                }
                else
                {
                    itemSlotNumber.style.display = DisplayStyle.None;
                }
            }

            if (!cellInfo.IsEmpty && itemIcon != null)
            {
                var icon = cellInfo.Currency.GetIcon();
                if (icon != null)
                {
                    SetSpriteAsBackground(itemIcon, icon);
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

            // Weapons hide both count and capacity. A currency missing from the currencies base is
            // not treated as a weapon and falls through to the container or count branches.
            var isWeapon = !cellInfo.IsEmpty &&
                           _currenciesBase.TryGetCurrency(cellInfo.Currency.Uid, out CurrencyVo currencyVo) &&
                           currencyVo.type == ECurrencyType.Weapon;

            if (isWeapon)
            {
                if (itemCount != null)
                {
                    itemCount.style.display = DisplayStyle.None;
                }

                if (itemCapacity != null)
                {
                    itemCapacity.style.display = DisplayStyle.None;
                }
            }
            else if (!cellInfo.IsEmpty && _containersBase.HasContainer(cellInfo.Currency.Uid))
            {
                // For containers, the capacity shown comes from the first stored child with count
                // above zero that matches a configured child currency. It falls back to the first
                // configured child, or stays 0 if none are configured. With children [{A,0},{B,3}]
                // and config [{A,10},{B,20}], A is skipped for its zero count, B matches, and the
                // capacity is 20.
                var container = _containersBase.GetContainer(cellInfo.Currency.Uid);
                var containerFillTotal = cellInfo.GetContainerFillTotal();
                var containerCapacity = 0;
                if (container.childCurrencies != null && container.childCurrencies.Length > 0)
                {
                    var children = cellInfo.ContainerChildren;
                    var foundPopulatedMatch = false;
                    if (children != null && children.Count > 0)
                    {
                        for (var childIndex = 0; childIndex < children.Count; childIndex++)
                        {
                            if (children[childIndex].count <= 0)
                            {
                                continue;
                            }

                            for (var configIndex = 0;
                                 configIndex < container.childCurrencies.Length;
                                 configIndex++)
                            {
                                if (container.childCurrencies[configIndex].childCurrencyId !=
                                    children[childIndex].childCurrencyId)
                                {
                                    continue;
                                }

                                containerCapacity = container.childCurrencies[configIndex].capacity;
                                foundPopulatedMatch = true;
                                break;
                            }

                            // Ends the outer loop once a configured match is found, so later
                            // children cannot override it.
                            if (foundPopulatedMatch)
                            {
                                break;
                            }
                        }
                    }

                    // Covers containers whose children are all empty or unmatched. This reads
                    // index 0, which the Length > 0 check above guarantees exists.
                    if (!foundPopulatedMatch)
                    {
                        containerCapacity = container.childCurrencies[0].capacity;
                    }
                }

                if (itemCapacity != null)
                {
                    // For example, a fill total of 3 with capacity 20 reads "3/20".
                    itemCapacity.text = $"{containerFillTotal}/{containerCapacity}";
                    itemCapacity.style.display = DisplayStyle.Flex;
                }

                if (itemCount != null)
                {
                    itemCount.style.display = DisplayStyle.None;
                }
            }
            else
            {
                if (itemCount != null)
                {
                    // The cast truncates, so a value of 2.7 shows "2". Zero, negative or
                    // fractional values under 1 leave the label empty and hidden.
                    int value = (int)cellInfo.Currency.Value;
                    itemCount.text = value > 0 ? value.ToString() : "";
                    itemCount.style.display = value > 0 ? DisplayStyle.Flex : DisplayStyle.None;
                }

                if (itemCapacity != null)
                {
                    itemCapacity.style.display = DisplayStyle.None;
                }
            }

            if (itemSelectFrame != null)
            {
                itemSelectFrame.style.display = DisplayStyle.None;
            }

            // The cell index is captured when the element is created, so the element's drag
            // identity is valid only until the next rebuild.
            var manipulator = new InventoryItemManipulator(this, index);
            itemElement.AddManipulator(manipulator);

            _inventoryItemsContainer.Add(templateContainer);
        }

        /// <summary>
        /// Records the index even if no icon can be shown. The icon appears only for a non-empty
        /// cell whose currency has an icon. A supplied position is treated as panel coordinates;
        /// without one, the current screen mouse position is converted.
        /// </summary>
        internal void OnBeginDrag(int index, VisualElement itemElement, Vector2? position = null)
        {
            _draggedItemIndex = index;

            if (_dragIcon != null && _inventoryService.TryGetInventory(_inventoryUid, out var inventory))
            {
                var cellInfo = inventory.Cells[index];
                if (!cellInfo.IsEmpty)
                {
                    var icon = cellInfo.Currency.GetIcon();
                    if (icon != null)
                    {
                        SetSpriteAsBackground(_dragIcon, icon);
                        _dragIcon.style.position = Position.Absolute;
                        _dragIcon.style.display = DisplayStyle.Flex;
                        _dragIcon.style.visibility = Visibility.Visible;
                        _dragIcon.style.opacity = 0.8f;
                        _dragIcon.style.flexShrink = 0;
                        _dragIcon.style.flexGrow = 0;
                        _dragIcon.BringToFront();

                        if (position != null)
                        {
                            UpdateDragIconPosition(position.Value, true);
                        }
                        else
                        {
                            UpdateDragIconPosition();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Expects panel coordinates, unlike the parameterless overload, which reads screen space.
        /// </summary>
        internal void OnDrag(Vector2 mousePosition)
        {
            UpdateDragIconPosition(mousePosition, true);
        }

        /// <summary>
        /// Dropping on the same cell, with no active drag, or with an unknown inventory returns
        /// before EndDrag, so _draggedItemIndex stays as it was. Otherwise a shared currency Uid
        /// merges, an empty target moves, and anything else swaps. An empty dragged cell makes no
        /// service call but still rebuilds and ends the drag.
        /// </summary>
        internal void OnDrop(int targetIndex, VisualElement targetElement)
        {
            if (!_draggedItemIndex.HasValue)
            {
                return;
            }

            if (targetIndex == _draggedItemIndex.Value)
            {
                return;
            }

            if (!_inventoryService.TryGetInventory(_inventoryUid, out var inventory))
                return;

            var draggedCell = inventory.Cells[_draggedItemIndex.Value];
            var targetCell = inventory.Cells[targetIndex];

            if (!draggedCell.IsEmpty)
            {
                if (!targetCell.IsEmpty && draggedCell.Currency.Uid == targetCell.Currency.Uid)
                {
                    _inventoryService.MergeItems(_inventoryUid, _draggedItemIndex.Value, targetIndex);
                }
                else if (targetCell.IsEmpty)
                {
                    _inventoryService.MoveItem(_inventoryUid, _draggedItemIndex.Value, targetIndex);
                }
                else
                {
                    _inventoryService.SwapItems(_inventoryUid, _draggedItemIndex.Value, targetIndex);
                }
            }

            // Rebuilds before clearing drag state, so the elements reflect the cells after the
            // inventory change.
            CreateItems();
            EndDrag();
        }

        /// <summary>
        /// A release over nothing, or over an element that is not a mapped item, counts as dropping
        /// outside the grid and removes the dragged cell's item. Two exceptions only cancel the
        /// drag: another window being open, or the item being a weapon. A release over a mapped
        /// item only ends the drag here.
        /// </summary>
        internal void OnEndDrag(VisualElement targetElement)
        {
            if (targetElement == null || !_itemElementToIndex.ContainsKey(targetElement))
            {
                if (_draggedItemIndex != null)
                {
                    // Another open window means the pointer may be over that window, so the item
                    // is kept and only the drag is cancelled.
                    if (_uiWindowStateService != null && _uiWindowStateService.IsAnyOtherOpen(UiWindowId.Inventory))
                    {
                        EndDrag();

                        return;
                    }

                    if (_inventoryService.TryGetInventory(_inventoryUid, out var dropInv))
                    {
                        var droppedCell = dropInv.Cells[_draggedItemIndex.Value];
                        if (!droppedCell.IsEmpty &&
                            _currenciesBase.TryGetCurrency(droppedCell.Currency.Uid, out CurrencyVo dropCurrencyVo) &&
                            dropCurrencyVo.type == ECurrencyType.Weapon)
                        {
                            EndDrag();

                            return;
                        }
                    }

                    // Removes from the dragged cell index, then rebuilds so the emptied cell is
                    // redrawn.
                    _inventoryService.RemoveItem(_inventoryUid, _draggedItemIndex.Value);
                    CreateItems();
                }
            }

            EndDrag();
        }

        /// <summary>
        /// Runs EndDrag through the panel scheduler instead of during the current call, leaving the
        /// inventory unchanged. When there is no root to schedule on, it ends the drag at once.
        /// </summary>
        internal void DeferCancelDragWithoutInventoryAction()
        {
            if (_root == null)
            {
                EndDrag();

                return;
            }

            _root.schedule.Execute(() => EndDrag());
        }

        /// <summary>
        /// Sets the drag icon's picking mode to Ignore for one Pick so the element under the icon
        /// is returned instead of the icon, then restores the previous mode. Returns null before
        /// the root is attached to a panel.
        /// </summary>
        internal VisualElement PickElementIgnoringDragIcon(Vector2 panelPosition)
        {
            var panel = _root?.panel;
            if (panel == null)
            {
                return null;
            }

            var previousMode = PickingMode.Position;
            var hasDragIcon = _dragIcon != null;
            if (hasDragIcon)
            {
                previousMode = _dragIcon.pickingMode;
                _dragIcon.pickingMode = PickingMode.Ignore;
            }

            var picked = panel.Pick(panelPosition);

            if (hasDragIcon)
            {
                _dragIcon.pickingMode = previousMode;
            }

            return picked;
        }

        /// <summary>
        /// Clears only drag state and the icon; the inventory and item elements are left as they
        /// are.
        /// </summary>
        private void EndDrag()
        {
            _draggedItemIndex = null;

            if (_dragIcon != null)
            {
                _dragIcon.style.display = DisplayStyle.None;
                _dragIcon.style.visibility = Visibility.Hidden;
            }
        }

        private void UpdateDragIconPosition()
        {
            if (_dragIcon == null)
            {
                return;
            }

            // Input.mousePosition is in screen space, so this overload leaves usePanelCoordinates
            // false to get a conversion.
            var mousePosition = Input.mousePosition;
            UpdateDragIconPosition(mousePosition);
        }

        /// <summary>
        /// Centers the icon on the pointer. Width and height fall back to 64 when layout has not
        /// resolved a size yet (NaN or zero). With the pointer at (300,200) and a 64-pixel icon,
        /// left is 268 and top is 168.
        /// </summary>
        private void UpdateDragIconPosition(Vector2 mousePosition, bool usePanelCoordinates = false)
        {
            if (_dragIcon == null || _root == null)
                return;

            var panel = _root.panel;
            if (panel == null)
                return;

            Vector2 panelPosition;
            if (usePanelCoordinates)
            {
                panelPosition = mousePosition;
            }
            else
            {
                panelPosition = RuntimePanelUtils.ScreenToPanel(panel, mousePosition);
            }

            var width = _dragIcon.resolvedStyle.width;
            var height = _dragIcon.resolvedStyle.height;

            if (float.IsNaN(width) || width <= 0)
            {
                width = 64;
            }

            if (float.IsNaN(height) || height <= 0)
            {
                height = 64;
            }

            _dragIcon.style.position = Position.Absolute;
            _dragIcon.style.left = new StyleLength(panelPosition.x - width * 0.5f);
            _dragIcon.style.top = new StyleLength(panelPosition.y - height * 0.5f);
            _dragIcon.style.visibility = Visibility.Visible;
            _dragIcon.style.opacity = 0.8f;
        }

        /// <summary>
        /// Checks the element itself, then only its direct children. Passing the template wrapper
        /// therefore finds the inner item one level down, while deeper descendants such as the icon
        /// return null.
        /// </summary>
        internal int? GetItemIndex(VisualElement element)
        {
            if (_itemElementToIndex.TryGetValue(element, out int index))
            {
                return index;
            }

            foreach (VisualElement child in element.Children())
            {
                if (_itemElementToIndex.TryGetValue(child, out index))
                {
                    return index;
                }
            }

            return null;
        }

        /// <summary>
        /// Linear scan over items from the last rebuild; the first item whose worldBound contains
        /// the point wins. Returns null before InitializeUI has found the container.
        /// </summary>
        internal VisualElement FindItemElementAtPosition(Vector2 panelPosition)
        {
            if (_inventoryItemsContainer == null)
            {
                return null;
            }

            foreach (VisualElement element in _cachedItems)
            {
                var worldBound = element.worldBound;

                if (worldBound.Contains(panelPosition))
                {
                    return element;
                }
            }

            return null;
        }

        /// <summary>
        /// Null sprite or element leaves the current background unchanged.
        /// </summary>
        public static void SetSpriteAsBackground(VisualElement element, Sprite sprite)
        {
            if (sprite == null || element == null)
                return;

            element.style.backgroundImage = new StyleBackground(sprite);
        }

        private void OnCloseClicked()
        {
            // Plays the click at the origin before hiding.
            AudioManager.instance.PlayOneShot(FMODEvents.instance.buttonClick, Vector2.zero);
            Hide();
        }

        /// <summary>
        /// Rebuilds items and unlocks the cursor on every call, even when already visible. Opened
        /// fires only on the hidden-to-visible transition.
        /// </summary>
        public void Show()
        {
            if (_root == null)
                return;

            _root.style.display = DisplayStyle.Flex;

            CreateItems();

            _uiWindowStateService?.SetOpen(UiWindowId.Inventory, true);

            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;

            if (_isVisible)
            {
                return;
            }

            _isVisible = true;
            Opened?.Invoke();
        }

        /// <summary>
        /// With no root, display and cursor are left alone, but Closed is still raised if the
        /// window was marked visible.
        /// </summary>
        public void Hide()
        {
            if (_root != null)
            {
                _root.style.display = DisplayStyle.None;
                _uiWindowStateService?.SetOpen(UiWindowId.Inventory, false);
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }

            if (!_isVisible)
            {
                return;
            }

            _isVisible = false;
            Closed?.Invoke();
        }

        /// <summary>
        /// Chooses by the inline display value that Show and Hide write to the root.
        /// </summary>
        public void Toggle()
        {
            if (_root == null)
                return;

            if (_root.style.display == DisplayStyle.None)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// True only when the inline display is Flex, which Show sets and Hide replaces with None.
        /// </summary>
        public bool IsOpen()
        {
            return _root != null && _root.style.display == DisplayStyle.Flex;
        }
    }
}
