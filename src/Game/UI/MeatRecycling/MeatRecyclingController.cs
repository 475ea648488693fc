/*
 * Runs the meat recycling window, where the player loads briquettes into a station, picks how many
 * units of each ingredient to extract within a shared briquette weight budget, and then extracts
 * them or throws the briquette away. InitializeUI must run first to bind the named elements and
 * buttons, and InitializeWithStation selects the station that every later refresh resolves.
 * RefreshUI re-reads the briquette state from the domain and rebuilds the ingredient rows. The
 * pending picks live in _selectedIngredients, the rows in _ingredientUIStates, and the unspent
 * budget in _remainingBriquetteWeight, and the take handler commits the picks. Showing and hiding
 * also closes the inventory window, and a flag keeps the two windows from closing each other in a
 * loop.
 */
using System.Collections.Generic;
using Db.Currencies;
using Db.MeatRecycling;
using Db.Stations;
using Game.Currency;
using Game.Inventory;
using Game.Stations;
using Game.UI.Inventory;
using Core.IdMapping;
using Game.Core.Uids;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.MeatRecycling
{
    public class MeatRecyclingController : IInitializable, System.IDisposable
    {
        /// <summary>
        /// Domain service that answers every question about briquettes and ingredients and carries
        /// out the add, dispose and extract actions.
        /// </summary>
        private readonly MeatRecyclingDomain _recyclingDomain;
        private readonly IMeatRecyclingBase _meatRecyclingBase;
        private readonly IStationsBase _stationsBase;
        private readonly ICurrenciesBase _currenciesBase;
        private readonly IInventoryService _inventoryService;
        /// <summary>
        /// May be null; every use here checks for that except the drop handler, which reads the
        /// current drag from it.
        /// </summary>
        private readonly InventoryController _inventoryController;
        private readonly StationFacade _stationFacade;
        private readonly IUiWindowStateService _uiWindowStateService;

        private VisualElement _root;
        private VisualElement _ingredientsContainer;
        private Label _briquetteCountLabel;
        private Label _briquetteWeightLabel;
        private VisualElement _briquetteWeightFill;
        private VisualElement _briquetteDropZone;
        private Button _disposeButton;
        private Button _takeButton;
        private Button _upgradeButton;
        private Button _closeButton;

        /// <summary>
        /// Row layout cloned once per ingredient; stays null when the resource is missing, and then
        /// no rows are built.
        /// </summary>
        private VisualTreeAsset _ingredientItemTemplate;

        private const string MEAT_BRIQUETTE_CURRENCY_ID = "C_MeatBriquette";

        private Uid _currentStationId;
        private int _currentStationLevel;
        /// <summary>
        /// Full weight of a briquette, used as the 100% mark of the fill bar and as the cap when
        /// weight is returned.
        /// </summary>
        private int _currentBriquetteWeight;
        /// <summary>
        /// Weight still free for new picks; each pick subtracts its ingredient weight and each
        /// removal adds it back.
        /// </summary>
        private int _remainingBriquetteWeight;
        /// <summary>
        /// True only while CloseInventoryWindow hides the inventory, so the Closed event it raises
        /// is ignored.
        /// </summary>
        private bool _suppressInventoryCloseEvent;

        /// <summary>
        /// Pending pick count per ingredient currency, emptied on every list rebuild, so picks not
        /// yet taken are lost on refresh.
        /// </summary>
        private Dictionary<Uid, int> _selectedIngredients = new();
        /// <summary>
        /// Row widgets and limits per ingredient currency, filled in step with _selectedIngredients
        /// for each row built.
        /// </summary>
        private readonly Dictionary<Uid, IngredientUIState> _ingredientUIStates = new();

        /// <summary>
        /// Widgets and limits of one ingredient row, kept so labels and buttons can be updated
        /// without querying the tree again.
        /// </summary>
        private class IngredientUIState
        {
            public HumanIngredientVo Ingredient;
            public Label QuantityLabel;
            public Label WeightLabel;
            public Button DecreaseButton;
            public Button IncreaseButton;
            /// <summary>
            /// Extractable amount from the domain when the row was built; the increase step never
            /// goes past it.
            /// </summary>
            public int MaxAmount;
        }

        public MeatRecyclingController(
            MeatRecyclingDomain recyclingDomain,
            IMeatRecyclingBase meatRecyclingBase,
            IStationsBase stationsBase,
            ICurrenciesBase currenciesBase,
            IInventoryService inventoryService,
            InventoryController inventoryController,
            StationFacade stationFacade,
            IUiWindowStateService uiWindowStateService)
        {
            _recyclingDomain = recyclingDomain;
            _meatRecyclingBase = meatRecyclingBase;
            _stationsBase = stationsBase;
            _currenciesBase = currenciesBase;
            _inventoryService = inventoryService;
            _inventoryController = inventoryController;
            _stationFacade = stationFacade;
            _uiWindowStateService = uiWindowStateService;

            // Subscribing here and unsubscribing in Dispose keeps this window in step when the
            // inventory is closed on its own.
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
            if (_inventoryController != null)
            {
                _inventoryController.Closed -= OnInventoryClosed;
            }
        }

        private void LoadTemplates()
        {
            _ingredientItemTemplate = Resources.Load<VisualTreeAsset>("Prefabs/Ui/MeatRecycling/IngredientItem");

            if (_ingredientItemTemplate == null)
            {
                Debug.LogWarning("[MeatRecyclingController] IngredientItem template not found in Resources");
            }
        }

        /// <summary>
        /// Elements are looked up by name and any missing one stays null; every later use checks
        /// for null, so a layout without a button or label just loses that feature.
        /// </summary>
        public void InitializeUI(VisualElement root)
        {
            _root = root;

            var windowContainer = _root.Q<VisualElement>("meat-recycling-window");
            _ingredientsContainer = _root.Q<VisualElement>("ingredients-container");
            _briquetteCountLabel = _root.Q<Label>("briquette-count-label");
            _briquetteWeightLabel = _root.Q<Label>("briquette-weight-label");
            _briquetteWeightFill = _root.Q<VisualElement>("briquette-weight-fill");
            _briquetteDropZone = _root.Q<VisualElement>("briquette-drop-zone");
            _disposeButton = _root.Q<Button>("dispose-button");
            _takeButton = _root.Q<Button>("take-button");
            _upgradeButton = _root.Q<Button>("upgrade-button");
            _closeButton = _root.Q<Button>("close-button");

            if (_closeButton != null) _closeButton.clicked += OnCloseClicked;
            if (_disposeButton != null) _disposeButton.clicked += OnDisposeClicked;
            if (_takeButton != null) _takeButton.clicked += OnTakeClicked;
            if (_upgradeButton != null) _upgradeButton.clicked += OnUpgradeClicked;

            if (_briquetteDropZone != null)
            {
                // Releasing the pointer over this zone while an inventory item is being dragged
                // counts as dropping a briquette.
                _briquetteDropZone.RegisterCallback<PointerUpEvent>(OnBriquetteDropped);
            }
        }

        public void InitializeWithStation(Uid stationId)
        {
            _currentStationId = stationId;
            // The level starts at 1 here, and capacity and the ingredient list are looked up for
            // this level.
            _currentStationLevel = 1;
            RefreshUI();
        }

        private void RefreshUI()
        {
            UpdateBriquetteStatus();
            UpdateIngredientsList();
        }

        /// <summary>
        /// Reads briquette index 0 as the active one. Without an active briquette the remaining
        /// weight is set to 0, which leaves the bar empty and every increase button disabled.
        /// </summary>
        private void UpdateBriquetteStatus()
        {
            var station = _stationFacade.Resolve(_currentStationId);
            var briquetteCount = _recyclingDomain.GetBriquetteCount(station);
            var maxCapacity = _recyclingDomain.GetStationCapacity(_currentStationLevel);

            if (_briquetteCountLabel != null)
            {
                _briquetteCountLabel.text = $"БРИКЕТ {briquetteCount}/{maxCapacity}";
            }

            if (_recyclingDomain.HasActiveBriquette(station))
            {
                var currentWeight = _recyclingDomain.GetBriquetteWeight(station, 0);
                _currentBriquetteWeight = _recyclingDomain.GetInitialBriquetteWeight();
                _remainingBriquetteWeight = currentWeight;
                UpdateBriquetteWeightUI();
            }
            else
            {
                _currentBriquetteWeight = _recyclingDomain.GetInitialBriquetteWeight();
                _remainingBriquetteWeight = 0;
                UpdateBriquetteWeightUI();
            }
        }

        /// <summary>
        /// Rebuilds the rows from nothing: clearing the container drops the old cloned buttons
        /// together with their click handlers, so handlers do not pile up over refreshes.
        /// </summary>
        private void UpdateIngredientsList()
        {
            if (_ingredientsContainer == null) return;

            _ingredientsContainer.Clear();
            _selectedIngredients.Clear();
            _ingredientUIStates.Clear();

            var station = _stationFacade.Resolve(_currentStationId);

            // With no briquette loaded the list stays empty rather than showing rows that could
            // not be used.
            if (!_recyclingDomain.HasActiveBriquette(station))
            {
                Debug.Log("[MeatRecyclingController] No active briquette");
                return;
            }

            var ingredients = _recyclingDomain.GetAvailableIngredients(_currentStationLevel);

            foreach (var ingredient in ingredients)
            {
                CreateIngredientItem(ingredient);
            }
        }

        /// <summary>
        /// Builds one row only when the domain reports a positive extractable amount for this
        /// station, so ingredients with nothing to take get no row.
        /// </summary>
        private void CreateIngredientItem(HumanIngredientVo ingredient)
        {
            if (_ingredientItemTemplate == null) return;

            var station = _stationFacade.Resolve(_currentStationId);
            var extractableAmount = _recyclingDomain.CalculateExtractableAmount(station, ingredient);
            if (extractableAmount <= 0) return;

            var itemElement = _ingredientItemTemplate.CloneTree();
            var ingredientContainer = itemElement.Q<VisualElement>("ingredient-item");
            var nameLabel = itemElement.Q<Label>("ingredient-name");
            var quantityLabel = itemElement.Q<Label>("quantity-label");
            var weightLabel = itemElement.Q<Label>("weight-label");
            var decreaseButton = itemElement.Q<Button>("decrease-button");
            var increaseButton = itemElement.Q<Button>("increase-button");
            var iconElement = itemElement.Q<VisualElement>("ingredient-icon");

            string currencyName = "Unknown";
            if (_currenciesBase.TryGetCurrency(ingredient.currencyId, out var currency))
            {
                // A blank display name falls back to the currency name; an unknown currency keeps
                // the fallback text and gets no icon.
                currencyName = string.IsNullOrWhiteSpace(currency.displayName) ? currency.currencyName : currency.displayName;

                if (iconElement != null)
                {
                    iconElement.style.backgroundImage = new StyleBackground(currency.id.GetIcon());
                }
            }

            if (nameLabel != null) nameLabel.text = currencyName;

            _selectedIngredients[ingredient.currencyId] = 0;

            var uiState = new IngredientUIState
            {
                Ingredient = ingredient,
                QuantityLabel = quantityLabel,
                WeightLabel = weightLabel,
                DecreaseButton = decreaseButton,
                IncreaseButton = increaseButton,
                MaxAmount = extractableAmount
            };
            _ingredientUIStates[ingredient.currencyId] = uiState;

            UpdateIngredientLabels(ingredient.currencyId);

            if (decreaseButton != null)
            {
                // The lambda captures the currency id, so each row's buttons act only on their own
                // entry in the shared dictionaries.
                decreaseButton.clicked += () => OnIngredientDecrease(ingredient.currencyId);
            }

            if (increaseButton != null)
            {
                increaseButton.clicked += () => OnIngredientIncrease(ingredient.currencyId);
            }

            UpdateIngredientButtonsState(ingredient.currencyId);

            _ingredientsContainer.Add(itemElement);
        }

        /// <summary>
        /// Removes one unit and returns its weight to the budget, capped at the full briquette
        /// weight. Example: full 100, remaining 70, weight 20 gives 90; at remaining 95 it gives
        /// 100, not 115.
        /// </summary>
        private void OnIngredientDecrease(Uid currencyId)
        {
            if (!_selectedIngredients.TryGetValue(currencyId, out var currentAmount) || currentAmount <= 0)
                return;

            if (!_ingredientUIStates.TryGetValue(currencyId, out var uiState))
                return;

            _selectedIngredients[currencyId] = currentAmount - 1;

            if (uiState.Ingredient.weight > 0)
            {
                _remainingBriquetteWeight = Mathf.Min(_currentBriquetteWeight, _remainingBriquetteWeight + uiState.Ingredient.weight);
            }

            UpdateIngredientLabels(currencyId);
            UpdateBriquetteWeightUI();
            // Every row is refreshed, not just this one, because the shared budget may now let
            // other ingredients be increased again.
            UpdateAllIngredientButtonsState();
        }

        /// <summary>
        /// Adds one unit only when the ingredient has positive weight, the row limit is not reached
        /// and the budget covers one more unit. Example: remaining 25, weight 10: two clicks leave
        /// 5 and a third is refused.
        /// </summary>
        private void OnIngredientIncrease(Uid currencyId)
        {
            if (!_ingredientUIStates.TryGetValue(currencyId, out var uiState))
                return;

            if (!_selectedIngredients.TryGetValue(currencyId, out var currentAmount))
                currentAmount = 0;

            if (uiState.Ingredient.weight <= 0)
                return;

            if (currentAmount >= uiState.MaxAmount)
                return;

            if (_remainingBriquetteWeight < uiState.Ingredient.weight)
                return;

            _selectedIngredients[currencyId] = currentAmount + 1;
            _remainingBriquetteWeight -= uiState.Ingredient.weight;

            UpdateIngredientLabels(currencyId);
            UpdateBriquetteWeightUI();
            UpdateAllIngredientButtonsState();
        }

        private void UpdateIngredientLabels(Uid currencyId)
        {
            if (!_ingredientUIStates.TryGetValue(currencyId, out var uiState))
                return;

            var currentAmount = _selectedIngredients.TryGetValue(currencyId, out var amount) ? amount : 0;

            if (uiState.QuantityLabel != null)
            {
                uiState.QuantityLabel.text = $"кол-во: {currentAmount}";
            }

            if (uiState.WeightLabel != null)
            {
                var totalWeight = uiState.Ingredient.weight * currentAmount;
                uiState.WeightLabel.text = $"вес: {totalWeight}";
            }
        }

        /// <summary>
        /// Needed after any pick change because the remaining weight is shared by all rows.
        /// </summary>
        private void UpdateAllIngredientButtonsState()
        {
            foreach (var kvp in _ingredientUIStates)
            {
                UpdateIngredientButtonsState(kvp.Key);
            }
        }

        private void UpdateIngredientButtonsState(Uid currencyId)
        {
            if (!_ingredientUIStates.TryGetValue(currencyId, out var uiState))
                return;

            var currentAmount = _selectedIngredients.TryGetValue(currencyId, out var amount) ? amount : 0;

            uiState.DecreaseButton?.SetEnabled(currentAmount > 0);

            // Uses the same three conditions as OnIngredientIncrease, so an enabled button always
            // leads to a successful increase.
            var canIncrease = currentAmount < uiState.MaxAmount &&
                             uiState.Ingredient.weight > 0 &&
                             _remainingBriquetteWeight >= uiState.Ingredient.weight;
            uiState.IncreaseButton?.SetEnabled(canIncrease);
        }

        private void UpdateBriquetteWeightUI()
        {
            if (_briquetteWeightLabel != null)
            {
                _briquetteWeightLabel.text = $"единица веса брикета: {_remainingBriquetteWeight}";
            }

            // Fill width is remaining over full weight, clamped to 0–100%. Example: remaining 30
            // of 120 gives 25%. With a full weight of 0 the bar shows 0% and the division is
            // skipped.
            if (_briquetteWeightFill != null)
            {
                var percentage = 0f;
                if (_currentBriquetteWeight > 0)
                {
                    percentage = Mathf.Clamp01((float)_remainingBriquetteWeight / _currentBriquetteWeight);
                }
                _briquetteWeightFill.style.width = Length.Percent(percentage * 100f);
            }
        }

        /// <summary>
        /// Goes through a chain of checks: an active drag, the player inventory, a dragged cell
        /// index below the cell count, a non-empty cell holding the briquette currency, and then
        /// the domain's CanAddBriquette; any failure logs and returns. The UI is refreshed only
        /// when AddBriquette reports success.
        /// </summary>
        private void OnBriquetteDropped(PointerUpEvent evt)
        {
            var draggedItemIndex = _inventoryController.CurrentDraggedItemIndexInstance;
            if (draggedItemIndex == null)
            {
                Debug.Log("[MeatRecyclingController] No dragged item");
                return;
            }

            var playerInventoryUid = UidMappingService.GetOrCreateUid("INV_Player");
            if (!_inventoryService.TryGetInventory(playerInventoryUid, out var inventory))
            {
                Debug.LogWarning("[MeatRecyclingController] Player inventory not found");
                return;
            }

            if (draggedItemIndex.Value >= inventory.Cells.Count)
            {
                Debug.LogWarning("[MeatRecyclingController] Invalid dragged item index");
                return;
            }

            var cell = inventory.Cells[draggedItemIndex.Value];
            if (cell.IsEmpty)
            {
                Debug.LogWarning("[MeatRecyclingController] Dragged cell is empty");
                return;
            }

            var briquetteCurrencyUid = UidMappingService.GetOrCreateUid(MEAT_BRIQUETTE_CURRENCY_ID);
            if (cell.Currency.Uid != briquetteCurrencyUid)
            {
                Debug.LogWarning("[MeatRecyclingController] Item is not a briquette");
                return;
            }

            if (!_recyclingDomain.CanAddBriquette(_currentStationId, _currentStationLevel, out var reason))
            {
                Debug.LogWarning($"[MeatRecyclingController] Cannot add briquette: {reason}");
                return;
            }

            if (_recyclingDomain.AddBriquette(_currentStationId, playerInventoryUid, draggedItemIndex.Value))
            {
                Debug.Log("[MeatRecyclingController] Briquette added successfully");
                RefreshUI();
            }
        }

        /// <summary>
        /// Acts on the briquette at index 0, the same one UpdateBriquetteStatus treats as active,
        /// and then rebuilds the view.
        /// </summary>
        private void OnDisposeClicked()
        {
            var station = _stationFacade.Resolve(_currentStationId);

            if (!_recyclingDomain.HasActiveBriquette(station))
            {
                Debug.LogWarning("[MeatRecyclingController] No active briquette to dispose");
                return;
            }

            _recyclingDomain.DisposeBriquette(station, 0);
            Debug.Log("[MeatRecyclingController] Briquette disposed");
            RefreshUI();
        }

        private void OnTakeClicked()
        {
            var station = _stationFacade.Resolve(_currentStationId);

            if (!_recyclingDomain.HasActiveBriquette(station))
            {
                Debug.LogWarning("[MeatRecyclingController] No active briquette");
                return;
            }

            // Ingredient definitions are fetched again so each picked currency id can be matched
            // to the object ExtractResource needs; ids with no match are skipped.
            var ingredients = _recyclingDomain.GetAvailableIngredients(_currentStationLevel);

            foreach (var (currencyId, amount) in _selectedIngredients)
            {
                if (amount > 0)
                {
                    var ingredient = System.Array.Find(ingredients, i => i.currencyId == currencyId);
                    if (ingredient != null)
                    {
                        _recyclingDomain.ExtractResource(_currentStationId, ingredient, amount);
                    }
                }
            }

            Debug.Log("[MeatRecyclingController] Resources extracted");
            // The rebuild also clears all picks, so the same amounts cannot be taken twice.
            RefreshUI();
        }

        private void OnUpgradeClicked()
        {
            Debug.Log("[MeatRecyclingController] Upgrade button clicked (not implemented)");
        }

        private void OnCloseClicked()
        {
            Hide();
        }

        /// <summary>
        /// Unlocks and shows the cursor for the UI and refreshes so the window opens with current
        /// station data. Does nothing before InitializeUI has set the root.
        /// </summary>
        public void Show()
        {
            if (_root != null)
            {
                _root.style.display = DisplayStyle.Flex;
                _uiWindowStateService?.SetOpen(UiWindowId.MeatRecycling, true);

                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;

                RefreshUI();
                Debug.Log("[MeatRecyclingController] Window shown");
            }
        }

        /// <summary>
        /// Locks and hides the cursor again. The inventory-close handler passes false so this does
        /// not try to close the inventory that is already closing.
        /// </summary>
        public void Hide(bool hideInventory = true)
        {
            if (_root != null)
            {
                _root.style.display = DisplayStyle.None;
                _uiWindowStateService?.SetOpen(UiWindowId.MeatRecycling, false);

                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;

                Debug.Log("[MeatRecyclingController] Window hidden");
            }

            if (hideInventory)
            {
                CloseInventoryWindow();
            }
        }

        /// <summary>
        /// Relies on the inline display style set by Show or Hide; the view calls Hide right after
        /// binding, so the style is set before any toggle.
        /// </summary>
        public void Toggle()
        {
            if (_root != null)
            {
                bool isHidden = _root.style.display == DisplayStyle.None;
                if (isHidden)
                    Show();
                else
                    Hide();
            }
        }

        public bool IsOpen()
        {
            return _root != null && _root.style.display == DisplayStyle.Flex;
        }

        /// <summary>
        /// Follows the inventory closing only when the inventory closed on its own, not when this
        /// window closed it.
        /// </summary>
        private void OnInventoryClosed()
        {
            if (_suppressInventoryCloseEvent)
            {
                return;
            }

            if (IsOpen())
            {
                Hide(false);
            }
        }

        private void CloseInventoryWindow()
        {
            if (_inventoryController == null || !_inventoryController.IsOpen())
            {
                return;
            }

            // The finally block clears the flag even if Hide throws, so later inventory closes are
            // not ignored forever.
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
    }
}
