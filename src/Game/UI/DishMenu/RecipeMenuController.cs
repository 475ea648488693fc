/*
 * Runs the recipe window for one dish at one station. InitializeUI finds the named UI Toolkit
 * elements and hooks the buttons. InitializeWithRecipe picks the dish and station and builds the
 * per-dish ingredient table, and RefreshUI redraws the ingredient rows, timer, cook button and
 * batch counter from the station's state. A dragged inventory item dropped on a row's drop zone
 * moves at most the still-missing amount from that inventory cell into the station input. The cook
 * button starts a batch through the cooking domain or, once output exists, moves one dish into the
 * player inventory. Show starts a 200 ms refresh loop and opens the inventory, and Hide cancels
 * the loop and by default closes the inventory and relocks the cursor.
 */
using Cysharp.Threading.Tasks;
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
using Core.IdMapping;
using Db.DishMenu;
using Db.Currencies;
using Game.Currency;
using Game.Inventory;
using Game.Inventory.Domain;
using Game.Inventory.Abstractions;
using Game.PlayerHeldItem;
using Game.UI.Inventory;
using Game.Inventory.Signals;
using Game.Core.Uids;
using Game.Stations;
using DG.Tweening;

namespace Game.UI.DishMenu
{
    /// <summary>
    /// Zenject calls Initialize at startup to load the ingredient row template, and Dispose cancels
    /// any pending timer or warning and unhooks from the inventory's Closed event.
    /// </summary>
    public class RecipeMenuController : IInitializable, IDisposable
    {
        private readonly IDishMenuBase _dishMenuBase;
        private readonly ICurrenciesBase _currenciesBase;
        private readonly IInventoryService _inventoryService;
        private readonly ICurrencyInventoryService _currencyInventoryService;
        private readonly IInventoryRepository _inventoryRepository;
        private readonly IPlayerHeldItemService _playerHeldItemService;
        private readonly InventoryController _inventoryController;
        private readonly StationFacade _stationFacade;
        private readonly RecipeCookingDomain _cookingDomain;
        private readonly IUiWindowStateService _uiWindowStateService;
        private readonly SignalBus _signalBus;

        /// <summary>
        /// Optional injection leaves this null when no DishMenuView is bound. The back button then
        /// only hides this window and does not reopen the dish list.
        /// </summary>
        [Inject(Optional = true)]
        private DishMenuView _dishMenuView;

        private VisualElement _root;
        private VisualElement _ingredientsContainer;
        private VisualElement _dishIcon;
        private Label _dishNameLabel;
        private Label _dishAmountLabel;
        private Button _dishCountMinusButton;
        private Button _dishCountPlusButton;
        private Button _closeButton;
        private Button _cookButton;
        private Button _backButton;
        private Label _cookButtonText;
        private Label _timerLabel;
        private Label _warningLabel;
        
        private VisualTreeAsset _ingredientItemTemplate;
        
        private Uid _dishId;
        private Uid _stationId;
        private DishVo _dishVo;
        private IStation _station;
        /// <summary>
        /// Per-dish amounts keyed by ingredient currency Uid, rebuilt by each InitializeWithRecipe.
        /// Every check multiplies them by the active batch count: 2 per dish at a target of 3 means
        /// 6 required.
        /// </summary>
        private Dictionary<Uid, long> _requiredIngredients = new Dictionary<Uid, long>(); // per 1 dish
        /// <summary>
        /// Replaced on each Show after the old one is cancelled, so only one refresh loop runs at a
        /// time.
        /// </summary>
        private CancellationTokenSource _timerCts;
        /// <summary>
        /// Cancelled and replaced by every ShowWarning, so only the newest message's three-second
        /// auto-hide can fire.
        /// </summary>
        private CancellationTokenSource _warningCts;
        /// <summary>
        /// Raised only while this controller itself hides the inventory, so OnInventoryClosed does
        /// not answer that close by hiding this window again.
        /// </summary>
        private bool _suppressInventoryCloseEvent;
        /// <summary>
        /// Batch size chosen by the player, reset to 1 for each recipe. It applies only when the
        /// station has no running or ready batch of this dish; see GetActiveTargetCount.
        /// </summary>
        private int _targetCookCount = 1;
        
        private static readonly Color CookGreen = new Color(0.2f, 0.8f, 0.2f);
        private static readonly Color CookGray = new Color(0.5f, 0.5f, 0.5f);
        
        public RecipeMenuController(
            IDishMenuBase dishMenuBase,
            ICurrenciesBase currenciesBase,
            IInventoryService inventoryService,
            ICurrencyInventoryService currencyInventoryService,
            IInventoryRepository inventoryRepository,
            IPlayerHeldItemService playerHeldItemService,
            InventoryController inventoryController,
            StationFacade stationFacade,
            RecipeCookingDomain cookingDomain,
            IUiWindowStateService uiWindowStateService,
            SignalBus signalBus)
        {
            _dishMenuBase = dishMenuBase;
            _currenciesBase = currenciesBase;
            _inventoryService = inventoryService;
            _currencyInventoryService = currencyInventoryService;
            _inventoryRepository = inventoryRepository;
            _playerHeldItemService = playerHeldItemService;
            _inventoryController = inventoryController;
            _stationFacade = stationFacade;
            _cookingDomain = cookingDomain;
            _uiWindowStateService = uiWindowStateService;
            _signalBus = signalBus;
            
            // Hooked in the constructor and removed in Dispose. Any inventory close that this
            // controller did not start also hides this window.
            if (_inventoryController != null)
            {
                _inventoryController.Closed += OnInventoryClosed;
            }
        }

        public void Initialize()
        {
            LoadTemplates();
        }

        public void Dispose()
        {
            // Cancelling the tokens ends RunTimerLoop and AutoHideWarning through their
            // OperationCanceledException handlers.
            _timerCts?.Cancel();
            _timerCts = null;
            _warningCts?.Cancel();
            _warningCts = null;
            
            if (_inventoryController != null)
            {
                _inventoryController.Closed -= OnInventoryClosed;
            }
        }

        private void LoadTemplates()
        {
            // If this template is missing, CreateIngredientItem returns early for every row and
            // the ingredient list stays empty, while the header, buttons and timer still work.
            _ingredientItemTemplate = Resources.Load<VisualTreeAsset>("Prefabs/Ui/DishMenu/IngredientItem");
            if (_ingredientItemTemplate == null)
            {
                Debug.LogWarning("[RecipeMenuController] IngredientItem template not found in Resources");
            }
        }

        /// <summary>
        /// Call this before Show, since Show, Hide and IsOpen do nothing to the window while the
        /// root is unset. Any element may be missing from the tree, and every later use of these
        /// fields checks for null.
        /// </summary>
        public void InitializeUI(VisualElement root)
        {
            _root = root;
            _ingredientsContainer = _root.Q<VisualElement>("ingredients-container");
            _dishIcon = _root.Q<VisualElement>("dish-icon");
            _dishNameLabel = _root.Q<Label>("dish-name-label");
            _dishAmountLabel = _root.Q<Label>("dish-amount-label");
            _dishCountMinusButton = _root.Q<Button>("dish-count-minus-button");
            _dishCountPlusButton = _root.Q<Button>("dish-count-plus-button");
            _closeButton = _root.Q<Button>("close-button");
            _cookButton = _root.Q<Button>("cook-button");
            _backButton = _root.Q<Button>("back-button");
            _cookButtonText = _root.Q<Label>("cook-button-text");
            _timerLabel = _root.Q<Label>("timer-label");
            _warningLabel = _root.Q<Label>("warning-label");

            if (_closeButton != null)
            {
                _closeButton.clicked += OnCloseClicked;
            }

            if (_cookButton != null)
            {
                _cookButton.clicked += OnCookButtonClicked;
            }
            
            if (_backButton != null)
            {
                _backButton.clicked += OnBackButtonClicked;
            }

            if (_dishCountMinusButton != null)
            {
                _dishCountMinusButton.clicked += OnDishCountMinusClicked;
            }

            if (_dishCountPlusButton != null)
            {
                _dishCountPlusButton.clicked += OnDishCountPlusClicked;
            }
        }

        /// <summary>
        /// Caches the dish and station that all later handlers read. If the station is cooking this
        /// dish, or holds ready output that was last cooked as this dish, the batch total stored on
        /// the station is restored instead of 1. It is clamped to the dish maximum, so a stored
        /// total of 4 with a maximum of 3 shows 3.
        /// </summary>
        public void InitializeWithRecipe(Uid stationId, Uid dishId)
        {
            _stationId = stationId;
            _dishId = dishId;
            _dishVo = _dishMenuBase.GetDish(_dishId);
            _station = _stationFacade.Resolve(_stationId);
            _targetCookCount = 1;

            if (_station != null && _dishVo != null)
            {
                var readyCount = GetReadyCount();
                bool keepTargetContext = (_station.State.IsProcessing && _station.State.ActiveProcessId == _dishId)
                    || (readyCount > 0 && _station.State.LastCookDishId == _dishId);
                if (keepTargetContext && _station.State.ProcessTotalCount > 0)
                {
                    _targetCookCount = Mathf.Clamp(_station.State.ProcessTotalCount, 1, GetMaxCookCount());
                }
            }

            SetDishHeader();

            // Convert ingredients from array to dictionary for easier lookup
            _requiredIngredients.Clear();
            // The indexer overwrites, so an ingredient listed twice counts once, with its last
            // amount.
            foreach (var ingredient in _dishVo.ingredients)
            {
                _requiredIngredients[ingredient.Uid] = ingredient.Value;
            }

            RefreshUI();
        }

        /// <summary>
        /// Order: rows first (which also set the cook button and amount text), then the timer and
        /// cook button from the processing state, then the counter buttons.
        /// </summary>
        private void RefreshUI()
        {
            CreateItems();
            UpdateProcessUi();
            UpdateDishAmountTxt();
            UpdateTargetButtonsState();
        }

        /// <summary>
        /// Minus is disabled at 1 and plus at the dish maximum. Both are disabled while a batch
        /// runs or while output is waiting.
        /// </summary>
        private void UpdateTargetButtonsState()
        {
            bool canEditTarget = CanEditTargetCount();
            _dishCountMinusButton?.SetEnabled(canEditTarget && _targetCookCount > 1);
            _dishCountPlusButton?.SetEnabled(canEditTarget && _targetCookCount < GetMaxCookCount());
        }

        /// <summary>
        /// Rebuilds every row from scratch after clearing the container, so the drop-zone callbacks
        /// of the old rows are removed with those elements.
        /// </summary>
        private void CreateItems()
        {
            if (_ingredientsContainer == null) return;

            _ingredientsContainer.Clear();

            // Rows follow the dish's ingredient array order, because the drop zone stores this
            // index and ProcessIngredientDrop uses it to index the same array.
            for (int i = 0; i < _dishVo.ingredients.Length; i++)
            {
                var ingredient = _dishVo.ingredients[i];
                CreateIngredientItem(ingredient, i);
            }

            UpdateCookButtonState();
            UpdateDishAmountTxt();
        }

        private void CreateIngredientItem(CurrencyAmount ingredient, int index)
        {
            if (_ingredientItemTemplate == null) return;

            var item = _ingredientItemTemplate.CloneTree();
            var container = item.Q<VisualElement>("ingredient-item");
            var nameLabel = item.Q<Label>("ingredient-name");
            var amountLabel = item.Q<Label>("amount-label");
            var icon = item.Q<VisualElement>("ingredient-icon");
            var dropZone = item.Q<VisualElement>("ingredient-drop-zone");

            var currency = _currenciesBase.GetCurrency(ingredient.Uid);
            // A missing input entry leaves haveAmount at 0, so the row reads 0/required.
            _station.State.Input.TryGetValue(ingredient.Uid, out var haveAmount);
            int totalTarget = GetActiveTargetCount();
            var requiredAmount = ingredient.Value * totalTarget;
            // The shown amount is capped at the requirement. With 7 in the station and 2 per dish
            // at a target of 3, the row reads 6/6.
            var effectiveAmount = Math.Min(haveAmount, requiredAmount);
            string amountText = $"{effectiveAmount}/{requiredAmount}";

            if (nameLabel != null)
            {
                nameLabel.text = currency.currencyName;
            }
            
            if (amountLabel != null)
            {
                amountLabel.text = amountText;
            }

            if (icon != null)
            {
                icon.style.backgroundImage = new StyleBackground(ingredient.Uid.GetIcon());
            }

            // Register drag-and-drop handler on drop zone
            if (dropZone != null)
            {
                // Boxed row index that OnIngredientDropped casts back to int to find which
                // ingredient was targeted.
                dropZone.userData = index;
                // A drop is detected as a pointer release over the zone while the inventory
                // reports a dragged item index. No drag-and-drop event is used.
                dropZone.RegisterCallback<PointerUpEvent>(OnIngredientDropped);
            }

            _ingredientsContainer.Add(item);
        }

        /// <summary>
        /// Fires on a pointer release over a drop zone. It needs the inventory's current dragged
        /// index, and the event target must be the zone itself, not one of its children, before the
        /// stored row index is read.
        /// </summary>
        private void OnIngredientDropped(PointerUpEvent evt)
        {
            var inventoryItemIndex = _inventoryController?.CurrentDraggedItemIndexInstance;
            if (inventoryItemIndex == null)
            {
                Debug.Log("[RecipeMenuController] No dragged item");
                return;
            }

            var dropZone = evt.target as VisualElement;
            if (dropZone == null || dropZone.name != "ingredient-drop-zone")
            {
                var targetName = (evt.target as VisualElement)?.name ?? "unknown";
                Debug.Log($"[RecipeMenuController] Drop zone not found. Target: {targetName}");
                return;
            }

            if (dropZone.userData == null)
            {
                Debug.Log("[RecipeMenuController] Drop zone userData is null");
                return;
            }

            // Unboxes the index stored when the row was created.
            var recipeIngredientIndex = (int)dropZone.userData;
            Debug.Log($"[RecipeMenuController] Processing ingredient drop: inventoryIndex={inventoryItemIndex.Value}, recipeIndex={recipeIngredientIndex}");
            ProcessIngredientDrop(inventoryItemIndex.Value, recipeIngredientIndex);
        }

        /// <summary>
        /// Moves at most the missing amount of one ingredient from a player inventory cell into the
        /// station. The checks run in this order: the inventory exists, the index is in range, the
        /// cell is not empty, its currency matches the row, and the station is still short.
        /// Example: 2 per dish at target 3 needs 6, the station has 4 and the cell holds 5, so 2
        /// are taken and 3 stay in the cell. The inventory is changed and saved before the station
        /// insert, and both views are redrawn afterwards.
        /// </summary>
        private void ProcessIngredientDrop(int inventoryItemIndex, int recipeIngredientIndex)
        {
            // The player inventory is found through the Uid that this fixed key maps to.
            var playerUid = UidMappingService.GetOrCreateUid("INV_Player");
            if (!_inventoryService.TryGetInventory(playerUid, out var inventory))
            {
                Debug.LogWarning("[RecipeMenuController] Player inventory not found");
                return;
            }

            // Find inventory cell containing the item at this index
            if (inventoryItemIndex >= inventory.Cells.Count)
            {
                Debug.LogWarning($"[RecipeMenuController] Invalid inventory index: {inventoryItemIndex}");
                return;
            }

            var cell = inventory.Cells[inventoryItemIndex];
            if (cell.IsEmpty)
            {
                Debug.LogWarning("[RecipeMenuController] Inventory cell is empty");
                return;
            }

            var requiredIngredient = _dishVo.ingredients[recipeIngredientIndex];
            if (requiredIngredient.Uid != cell.Currency.Uid)
            {
                Debug.LogWarning($"[RecipeMenuController] Wrong ingredient type: expected {requiredIngredient.Uid}, got {cell.Currency.Uid}");
                return;
            }

            var availableAmount = cell.Currency.Value;
            var totalTarget = GetActiveTargetCount();
            var needed = requiredIngredient.Value * totalTarget;
            _station.State.Input.TryGetValue(requiredIngredient.Uid, out var alreadyAdded);
            var remainingNeeded = needed - alreadyAdded;
            
            // Skip if already have all needed ingredients
            if (remainingNeeded <= 0)
            {
                Debug.Log($"[RecipeMenuController] Ingredient already fully added");
                return;
            }
            
            // Take only what's needed
            var taken = Math.Min(availableAmount, remainingNeeded);

            Debug.Log($"[RecipeMenuController] Removing {taken} of {requiredIngredient.Uid} from cell {inventoryItemIndex} (available: {availableAmount}, needed: {remainingNeeded})");

            // Remove only the needed amount from inventory cell
            var cellValue = cell.Currency.Value;
            var remaining = cellValue - taken;
            
            if (remaining < 0)
            {
                Debug.LogWarning($"[RecipeMenuController] Cannot remove {taken} from cell {inventoryItemIndex}, only {cellValue} available");
                return;
            }
            
            // Only the concrete InventoryCell can be changed. Any other cell type is refused
            // before anything is inserted into the station.
            var inventoryCell = inventory.Cells[inventoryItemIndex] as Game.Inventory.Domain.InventoryCell;
            if (inventoryCell != null)
            {
                // A zero remainder clears the cell instead of leaving a stack of zero.
                if (remaining > 0)
                {
                    inventoryCell.SetCurrency(new CurrencyAmount(requiredIngredient.Uid, remaining));
                }
                else
                {
                    inventoryCell.Clear();
                }
                
                // Saves, then raises Processed for the player inventory so its listeners see the
                // changed cell.
                _inventoryRepository.Save();
                _currencyInventoryService.Processed?.Invoke(playerUid);
                Debug.Log($"[RecipeMenuController] Successfully removed {taken} from cell {inventoryItemIndex}. New value: {remaining}");
            }
            else
            {
                Debug.LogWarning($"[RecipeMenuController] Cell {inventoryItemIndex} is not InventoryCell");
                return;
            }

            // Add to station (only take what's needed)
            _station.TryInsert(requiredIngredient.Uid, taken);
            _stationFacade.Save();
            Debug.Log($"[RecipeMenuController] Successfully added {taken} to station");

            // Force UI refresh
            CreateItems();
            
            // Refresh the inventory window
            if (_inventoryController != null)
            {
                // Redraws the inventory window so the reduced or cleared cell shows at once.
                _inventoryController.RefreshInventory();
                Debug.Log("[RecipeMenuController] Called RefreshInventory for inventory controller");
            }
            else
            {
                Debug.LogWarning("[RecipeMenuController] InventoryController is null!");
            }
        }

        /// <summary>
        /// Chooses among three states in priority order. Ready output of this dish turns the button
        /// into a green take action. A running batch disables it in gray. Otherwise it is enabled
        /// only when every ingredient in the station input reaches per-dish amount times the active
        /// target. Back is hidden in the first two states.
        /// </summary>
        private void UpdateCookButtonState()
        {
            var dishCurrencyId = _dishVo.dishCurrencyId;
            _station.State.Output.TryGetValue(dishCurrencyId, out var haveDish);
            var canTakeFromStation = haveDish > 0;
            bool isCooking = _station.State.IsProcessing;

            // Back button: hidden while a result is ready or cooking is in progress
            if (_backButton != null)
            {
                _backButton.style.display = (canTakeFromStation || isCooking) ? DisplayStyle.None : DisplayStyle.Flex;
            }

            // Cook button state
            if (canTakeFromStation)
            {
                _cookButton?.SetEnabled(true);
                if (_cookButtonText != null)
                {
                    _cookButtonText.text = "Забрать";
                }
                if (_cookButton != null)
                {
                    _cookButton.style.backgroundColor = CookGreen;
                }
                UpdateDishAmountTxt();
            }
            else if (isCooking)
            {
                _cookButton?.SetEnabled(false);
                if (_cookButtonText != null)
                {
                    _cookButtonText.text = "Готовится...";
                }
                if (_cookButton != null)
                {
                    _cookButton.style.backgroundColor = CookGray;
                }
            }
            else
            {
                // Determine if all ingredients are present
                bool canCook = true;
                int totalTarget = GetActiveTargetCount();
                // Stops at the first short ingredient. An empty ingredient table leaves canCook
                // true.
                foreach (var ingredient in _requiredIngredients)
                {
                    _station.State.Input.TryGetValue(ingredient.Key, out var hasAmount);
                    long requiredAmount = ingredient.Value * totalTarget;
                    if (hasAmount < requiredAmount)
                    {
                        canCook = false;
                        break;
                    }
                }

                _cookButton?.SetEnabled(canCook);

                if (_cookButtonText != null)
                {
                    _cookButtonText.text = canCook ? "Приготовить" : "Недостаточно";
                }

                if (_cookButton != null)
                {
                    _cookButton.style.backgroundColor = canCook ? CookGreen : CookGray;
                }
            }
        }


        /// <summary>
        /// One button does three things: any ready output is taken first, a click during a running
        /// batch is ignored, and otherwise a new batch starts.
        /// </summary>
        private void OnCookButtonClicked()
        {
            if (GetReadyCount() > 0)
            {
                TryTakeResult();
                return;
            }

            if (_station.State.IsProcessing)
            {
                return;
            }

            // Converts cookTime to milliseconds with a floor of one second, so 0 gives 1000 and 5
            // gives 5000.
            var durationMs = Mathf.Max(1000, _dishVo.cookTime * 1000);
            var cookCount = GetActiveTargetCount();
            // On success the station is saved and the button switches to the cooking state at
            // once, without waiting for the next timer tick.
            var started = _cookingDomain.TryStartCooking(_station, _dishId, durationMs, cookCount);
            if (started)
            {
                // Save station state
                _stationFacade.Save();
                UpdateProcessUi();
                _cookButton?.SetEnabled(false);
                if (_cookButtonText != null)
                {
                    _cookButtonText.text = "Готовится...";
                }
                if (_cookButton != null)
                {
                    _cookButton.style.backgroundColor = CookGray;
                }
            }
        }

        /// <summary>
        /// Moves one finished dish into the player inventory. If the dish names a required
        /// currency, the player must hold at least one of it, and that one is removed only after
        /// the dish was added. If the add fails, the held item is set back and nothing is consumed.
        /// One unit then leaves station output, the station is saved, and a signal carries the
        /// inventory, the dish and the slot found to hold it, or null.
        /// </summary>
        private void TryTakeResult()
        {
            var dependencyCurrencyId = _dishVo.resNeedToTake;

            var playerUid = UidMappingService.GetOrCreateUid("CH_Player");
            if (!_inventoryService.TryGetInventory(playerUid, out var inventory))
            {
                ShowWarning("Инвентарь игрока недоступен");
                return;
            }

            var inventoryUid = inventory.Id;
            // Taken before the add so that FindAddedCurrencySlot can find the cell whose dish
            // count grew.
            var inventorySnapshot = CaptureInventorySnapshot(inventory);
            CurrencyAmount? heldItemBefore = null;
            int? heldSlotIndex = null;
            Uid? heldInventoryUid = null;

            // If a dependency currency is required, require holding exactly 1 of it in hand
            if (dependencyCurrencyId != Uid.Empty)
            {
                // Fails if nothing is held, or if the held item is another currency or has an
                // amount below 1. Both cases show the same warning naming the required currency.
                if (_playerHeldItemService.HasHeldItem == false || _playerHeldItemService.HeldItem == null)
                {
                    var curVo = _currenciesBase.GetCurrency(dependencyCurrencyId);
                    ShowWarning($"Чтобы забрать блюдо нужна {curVo.currencyName} в руке");
                    return;
                }

                var held = _playerHeldItemService.HeldItem.Value;
                if (held.Uid != dependencyCurrencyId || held.Value < 1)
                {
                    var curVo = _currenciesBase.GetCurrency(dependencyCurrencyId);
                    ShowWarning($"Чтобы забрать блюдо нужна {curVo.currencyName} в руке");
                    return;
                }

                heldItemBefore = held;
                heldSlotIndex = _playerHeldItemService.HeldSlotIndex;
                heldInventoryUid = _playerHeldItemService.OwnerInventoryUid;

                // Do not remove dependency here; we will AFTER adding the dish consume one heldInventoryUid cell
            }

            // The dish must be registered as a currency
            if (!_currenciesBase.TryGetCurrency(_dishVo.dishCurrencyId, out var dishDrop))
            {
                ShowWarning("Блюдо не зарегистрировано как валюта");
                return;
            }

            var amountToAdd = new CurrencyAmount(_dishVo.dishCurrencyId, 1);
            if (!_currencyInventoryService.AddCurrency(inventoryUid, amountToAdd))
            {
                // Restore held item if we couldn't add dish
                if (dependencyCurrencyId != Uid.Empty && heldItemBefore.HasValue)
                {
                    // Reapplies the captured held item. A missing slot index becomes 0 and a
                    // missing owner falls back to the player inventory.
                    _playerHeldItemService.SetHeldItem(heldItemBefore.Value, heldSlotIndex.GetValueOrDefault(), heldInventoryUid ?? inventoryUid);
                }
                ShowWarning("Нет места в инвентаре");
                return;
            }

            var addedSlotIndex = FindAddedCurrencySlot(inventory, inventorySnapshot, _dishVo.dishCurrencyId);

            // After adding dish, remove dependency currency from held inventory slot (if applicable)
            if (dependencyCurrencyId != Uid.Empty && heldItemBefore.HasValue)
            {
                // Consumes from the inventory cell the held item came from, not from the held
                // record. The step is skipped if that cell is out of range, empty or now holds
                // another currency.
                var invUid = heldInventoryUid ?? inventoryUid;
                if (_inventoryService.TryGetInventory(invUid, out var invToUse))
                {
                    var slotIdx = heldSlotIndex.GetValueOrDefault();
                    if (slotIdx < invToUse.Cells.Count)
                    {
                        var cell = invToUse.Cells[slotIdx];
                        if (!cell.IsEmpty && cell.Currency.Uid == dependencyCurrencyId)
                        {
                            var remaining = cell.Currency.Value - 1;
                            var mutableCell = invToUse.Cells[slotIdx] as Game.Inventory.Domain.InventoryCell;
                            if (mutableCell != null)
                            {
                                if (remaining > 0)
                                {
                                    mutableCell.SetCurrency(new CurrencyAmount(dependencyCurrencyId, remaining));
                                }
                                else
                                {
                                    mutableCell.Clear();
                                }
                                _inventoryRepository.Save();
                                _currencyInventoryService.Processed?.Invoke(invUid);

                                // Keeps the held record matched to the cell: set to the new count,
                                // or cleared when the last unit was used.
                                if (remaining > 0)
                                {
                                    var newHeld = new CurrencyAmount(dependencyCurrencyId, remaining);
                                    _playerHeldItemService.SetHeldItem(newHeld, slotIdx, invUid);
                                }
                                else
                                {
                                    _playerHeldItemService.ClearHeldItem();
                                }

                                var depVo = _currenciesBase.GetCurrency(dependencyCurrencyId);
                                Debug.Log($"[RecipeMenuController] Removed 1 {depVo.currencyName} from inventory. Remaining: {remaining}");
                            }
                        }
                    }
                }
            }

            // Remove 1 dish from station output (base amount per cook)
            var dishId = _dishVo.dishCurrencyId;
            // Only one unit leaves output per take, even from a larger batch. The entry is removed
            // at zero so later lookups read 0.
            if (_station.State.Output.TryGetValue(dishId, out var amount) && amount > 0)
            {
                var newAmount = amount - 1;
                if (newAmount <= 0)
                {
                    _station.State.Output.Remove(dishId);
                }
                else
                {
                    _station.State.Output[dishId] = newAmount;
                }
            }

            // Save station state
            _stationFacade.Save();

            // addedSlotIndex is null when no cell's count of the dish grew compared with the
            // snapshot.
            _signalBus.Fire(new AutoSelectPickedResourceSignal(inventoryUid, _dishVo.dishCurrencyId, addedSlotIndex));
            HideWarning();
            RefreshUI();
        }

        /// <summary>
        /// Records each empty cell as an empty Uid with amount 0, so later comparisons need no
        /// emptiness check.
        /// </summary>
        private static CurrencyAmount[] CaptureInventorySnapshot(IInventory inventory)
        {
            var snapshot = new CurrencyAmount[inventory.Cells.Count];
            for (int i = 0; i < inventory.Cells.Count; i++)
            {
                var cell = inventory.Cells[i];
                snapshot[i] = cell.IsEmpty ? new CurrencyAmount(Uid.Empty, 0) : cell.Currency;
            }

            return snapshot;
        }

        /// <summary>
        /// Returns the first cell that holds the currency with a larger amount than in the
        /// snapshot. A cell that held another currency before counts from 0, as does any cell
        /// beyond the snapshot. Example: cell 1 had 2 of the dish and now has 3, so 1 is returned.
        /// Returns null if no cell grew.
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

                var previous = i < snapshot.Length ? snapshot[i] : new CurrencyAmount(Uid.Empty, 0);
                var previousValue = previous.Uid == currencyId ? previous.Value : 0;
                if (cell.Currency.Value > previousValue)
                {
                    return i;
                }
            }

            return null;
        }

        /// <summary>
        /// Does nothing without a warning label. Each new message cancels the previous timer, so
        /// the label stays for a full three seconds after the latest warning.
        /// </summary>
        private void ShowWarning(string message)
        {
            if (_warningLabel == null) return;

            _warningLabel.style.display = DisplayStyle.Flex;
            _warningLabel.text = message;

            _warningCts?.Cancel();
            _warningCts = new CancellationTokenSource();
            AutoHideWarning(_warningCts.Token).Forget();
        }

        private void HideWarning()
        {
            if (_warningLabel == null) return;
            _warningLabel.style.display = DisplayStyle.None;
            _warningLabel.text = string.Empty;
        }
        
        /// <summary>
        /// When the token is cancelled by a newer warning, Hide or Dispose, the label is left as it
        /// is.
        /// </summary>
        private async UniTaskVoid AutoHideWarning(CancellationToken token)
        {
            try
            {
                await UniTask.Delay(3000, cancellationToken: token);
                HideWarning();
            }
            catch (OperationCanceledException)
            {
                // do nothing
            }
        }

        /// <summary>
        /// Remaining time is the station's finish time in Unix milliseconds minus the current UTC
        /// time. At zero or below it shows 00:00 until the station stops processing. The format
        /// shows only the minutes and seconds parts, so 83,000 ms reads 01:23.
        /// </summary>
        private void UpdateProcessUi()
        {
            if (_station.State.IsProcessing)
            {
                var finishUnix = _station.State.FinishUnixTimeMs;
                var nowUnix = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                var remainingMs = finishUnix - nowUnix;

                if (_timerLabel != null)
                {
                    _timerLabel.text = remainingMs > 0
                        ? TimeSpan.FromMilliseconds(remainingMs).ToString(@"mm\:ss")
                        : "00:00";
                }
            }
            else
            {
                if (_timerLabel != null)
                {
                    _timerLabel.text = string.Empty;
                }
            }

            // Runs on every timer tick, so the cook button also changes to take or cook once the
            // station finishes.
            UpdateCookButtonState();
        }
        
        
        
        private void SetDishHeader()
        {
            if (_dishIcon != null)
            {
                _dishIcon.style.backgroundImage = new StyleBackground(_dishVo.dishCurrencyId.GetIcon());
            }

            if (_dishNameLabel != null)
            {
                _dishNameLabel.text = _dishVo.name;
            }
        }
        
        /// <summary>
        /// Shows ready output over the active target, so 2 ready of a batch of 3 reads 2/3.
        /// </summary>
        private void UpdateDishAmountTxt()
        {
            if (_dishAmountLabel == null)
            {
                return;
            }

            var dishId = _dishVo.dishCurrencyId;
            _station.State.Output.TryGetValue(dishId, out var possibleDish);
            _dishAmountLabel.text = $"{possibleDish}/{GetActiveTargetCount()}";
        }

        private long GetReadyCount()
        {
            if (_station == null || _dishVo == null)
            {
                return 0;
            }

            _station.State.Output.TryGetValue(_dishVo.dishCurrencyId, out var ready);
            return ready;
        }

        private int GetMaxCookCount()
        {
            if (_dishVo == null)
            {
                return 1;
            }

            return Mathf.Max(1, _dishVo.maxDishCooking);
        }

        /// <summary>
        /// Picks the batch size that every amount uses. The station's stored total wins when it is
        /// cooking this dish or holds ready output last cooked as it. Otherwise any ready count is
        /// used, so 2 leftover dishes give 2. Otherwise the player's choice is used. Each result is
        /// clamped to 1..maximum.
        /// </summary>
        private int GetActiveTargetCount()
        {
            if (_station == null || _dishVo == null)
            {
                return Mathf.Clamp(_targetCookCount, 1, GetMaxCookCount());
            }

            var ready = GetReadyCount();
            bool keepTargetContext = (_station.State.IsProcessing && _station.State.ActiveProcessId == _dishId)
                || (ready > 0 && _station.State.LastCookDishId == _dishId);
            if (keepTargetContext && _station.State.ProcessTotalCount > 0)
            {
                return Mathf.Clamp(_station.State.ProcessTotalCount, 1, GetMaxCookCount());
            }

            if (ready > 0)
            {
                return Mathf.Clamp((int)ready, 1, GetMaxCookCount());
            }

            return Mathf.Clamp(_targetCookCount, 1, GetMaxCookCount());
        }

        /// <summary>
        /// With no station resolved, editing is allowed.
        /// </summary>
        private bool CanEditTargetCount()
        {
            if (_station == null)
            {
                return true;
            }

            // Allow changing target only before cooking starts and while no result is waiting.
            if (_station.State.IsProcessing)
            {
                return false;
            }

            return GetReadyCount() <= 0;
        }

        private void OnDishCountMinusClicked()
        {
            if (CanEditTargetCount() == false)
            {
                return;
            }

            // Never goes below 1, and RefreshUI then recalculates every required amount for the
            // new batch size.
            _targetCookCount = Mathf.Max(1, _targetCookCount - 1);
            RefreshUI();
        }

        private void OnDishCountPlusClicked()
        {
            if (CanEditTargetCount() == false)
            {
                return;
            }

            // Capped at the dish maximum. The redraw that follows shows the larger requirements.
            _targetCookCount = Mathf.Min(GetMaxCookCount(), _targetCookCount + 1);
            RefreshUI();
        }
        
        /// <summary>
        /// Redraws the timer and cook button every 200 ms until the token is cancelled by Hide,
        /// Dispose or a later Show.
        /// </summary>
        private async UniTaskVoid RunTimerLoop(CancellationToken token)
        {
            try
            {
                while (token.IsCancellationRequested == false)
                {
                    if (_station != null)
                    {
                        UpdateProcessUi();
                    }

                    await UniTask.Delay(200, cancellationToken: token);
                }
            }
            catch (OperationCanceledException)
            {
                // do nothing
            }
        }

        /// <summary>
        /// A close started elsewhere hides this window with the default Hide, which also relocks
        /// the cursor.
        /// </summary>
        private void OnInventoryClosed()
        {
            if (_suppressInventoryCloseEvent)
            {
                return;
            }

            if (IsOpen())
            {
                Hide();
            }
        }

        /// <summary>
        /// The flag is raised around the inventory Hide and reset in finally, so an exception
        /// cannot leave later close events ignored.
        /// </summary>
        private void CloseInventoryWindow()
        {
            if (_inventoryController == null || _inventoryController.IsOpen() == false)
            {
                return;
            }

            try
            {
                _suppressInventoryCloseEvent = true;
                _inventoryController.Hide();
            }
            finally
            {
                _suppressInventoryCloseEvent = false;
            }
        }


        private void OnCloseClicked()
        {
            Hide();
        }

        /// <summary>
        /// Reopens the dish list for the same station first. It then closes the inventory and hides
        /// this window with hideInventory false, so the cursor is not locked. The cursor is made
        /// visible and unlocked again at the end.
        /// </summary>
        private void OnBackButtonClicked()
        {
            // Capture stationId before hiding
            var stationId = _stationId;
            
            if (_dishMenuView != null && stationId != Uid.Empty)
            {
                _dishMenuView.InitializeAndShow(stationId);
            }
            
            // Ensure inventory is closed and cursor is correct
            if (_inventoryController != null && _inventoryController.IsOpen())
            {
                _inventoryController.Hide();
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
            }
            
            // Hide without hiding inventory (DishMenuView will reopen it)
            Hide(false);
            
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        /// <summary>
        /// Unlocks the cursor even when no root is bound. InitializeWithRecipe must have run first,
        /// because RefreshUI and the timer loop read the cached dish and station. A bound root is
        /// redrawn, marked open, given a fresh refresh loop and shown with the inventory for
        /// dropping ingredients.
        /// </summary>
        public void Show()
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            if (_root != null)
            {
                _root.style.display = DisplayStyle.Flex;
                RefreshUI();
                _uiWindowStateService?.SetOpen(UiWindowId.RecipeMenu, true);
                _timerCts?.Cancel();
                _timerCts = new CancellationTokenSource();
                RunTimerLoop(_timerCts.Token).Forget();

                // Show player inventory (deposit ingredients)
                if (_inventoryController != null)
                {
                    _inventoryController.Show();
                }
                Debug.Log("[RecipeMenuController] Window shown");
            }
            else
            {
                Debug.LogWarning("[RecipeMenuController] Show() called but _root is null. Cursor unlocked anyway.");
            }
        }

        /// <summary>
        /// With hideInventory false, the cursor state is kept and the inventory is left open for
        /// the caller. Timers and warnings are cancelled even when no root is bound.
        /// </summary>
        public void Hide(bool hideInventory = true)
        {
            if (_root != null)
            {
                _root.style.display = DisplayStyle.None;
                _uiWindowStateService?.SetOpen(UiWindowId.RecipeMenu, false);
                if (hideInventory)
                {
                    Cursor.visible = false;
                    Cursor.lockState = CursorLockMode.Locked;
                }
                Debug.Log("[RecipeMenuController] Window hidden");
            }
            _timerCts?.Cancel();
            _timerCts = null;
            _warningCts?.Cancel();
            _warningCts = null;

            if (hideInventory)
            {
                // Hide player inventory together with recipe window
                CloseInventoryWindow();
            }
        }

        public void Toggle()
        {
            if (_root != null)
            {
                // Compares the root's inline display style: None shows the window, and any other
                // value hides it.
                if (_root.style.display == DisplayStyle.None)
                {
                    Show();
                }
                else
                {
                    Hide();
                }
            }
        }

        public bool IsOpen()
        {
            // Reads only the inline style, so a root whose display was never set through this
            // class reads as closed.
            return _root != null && _root.style.display == DisplayStyle.Flex;
        }
    }
}
