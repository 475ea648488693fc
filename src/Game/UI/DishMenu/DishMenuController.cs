/*
 * Fills a UI Toolkit window with the dishes of one station and passes a chosen dish on to the
 * recipe menu. Initialize loads the row template once, InitializeUI later caches the window root,
 * container and close button, and InitializeWithStation stores the station and rebuilds the rows.
 * Show and Hide switch the root's inline display between Flex and None, report the state to the
 * window state service and set the cursor. Until InitializeUI supplies a root, Show only frees the
 * cursor and the other window methods do nothing.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Game.Core.Uids;
using Game.Interactables.Data;
using Db.DishMenu;
using Game.Stations;
using Zenject;
using System;
using Game.Currency;
using Game.UI;

namespace Game.UI.DishMenu
{
    public class DishMenuController : IInitializable, IDisposable
    {
        private readonly IDishMenuBase _dishMenuBase;
        private readonly StationFacade _stationFacade;
        private readonly RecipeMenuView _recipeMenuView;
        private readonly RecipeMenuController _recipeMenuController;
        private readonly IUiWindowStateService _uiWindowStateService;

        private VisualElement _root;
        private VisualElement _dishesContainer;
        private Button _closeButton;

        private VisualTreeAsset _dishItemTemplate;

        private Uid _currentStationId;

        public DishMenuController(
            IDishMenuBase dishMenuBase,
            StationFacade stationFacade,
            RecipeMenuView recipeMenuView,
            RecipeMenuController recipeMenuController,
            IUiWindowStateService uiWindowStateService)
        {
            _dishMenuBase = dishMenuBase;
            _stationFacade = stationFacade;
            _recipeMenuView = recipeMenuView;
            _recipeMenuController = recipeMenuController;
            _uiWindowStateService = uiWindowStateService;
        }

        public void Initialize()
        {
            LoadTemplates();
        }

        public void Dispose()
        {
        }

        private void LoadTemplates()
        {
            // Resources.Load returns null when no asset of this type sits at the path. The warning
            // is the only sign, and CreateDishItem then adds no rows.
            _dishItemTemplate = Resources.Load<VisualTreeAsset>("Prefabs/Ui/DishMenu/DishItem");

            if (_dishItemTemplate == null)
            {
                Debug.LogWarning("[DishMenuController] DishItem template not found in Resources");
            }
        }

        /// <summary>
        /// The view calls this from Start with its UIDocument root. The close button is wired only
        /// if the UXML contains an element named close-button.
        /// </summary>
        public void InitializeUI(VisualElement root)
        {
            _root = root;
            _dishesContainer = _root.Q<VisualElement>("dishes-container");
            _closeButton = _root.Q<Button>("close-button");

            if (_closeButton != null)
            {
                _closeButton.clicked += OnCloseClicked;
            }
        }

        public void InitializeWithStation(Uid stationId, InteractionData interactionData)
        {
            _currentStationId = stationId;
            RefreshUI();
        }

        public void InitializeWithStation(Uid stationId)
        {
            _currentStationId = stationId;
            RefreshUI();
        }

        private void RefreshUI()
        {
            UpdateDishesList();
        }

        private void UpdateDishesList()
        {
            if (_dishesContainer == null)
                return;

            // Clearing first stops the rebuild that runs on every Show from stacking duplicate
            // rows. Without a dishes-container element the whole rebuild is skipped.
            _dishesContainer.Clear();

            var dishes = _dishMenuBase.GetDishesByStation(_currentStationId);
            foreach (var dish in dishes)
            {
                CreateDishItem(dish);
            }
        }

        private void CreateDishItem(DishVo dishVo)
        {
            if (_dishItemTemplate == null)
            {
                return;
            }

            // Each dish gets its own clone of the template, and each named child is checked
            // separately. A template without dish-icon, for example, still yields a row with a
            // name and a button.
            var dishItem = _dishItemTemplate.CloneTree();
            var dishItemRoot = dishItem.Q<VisualElement>("dish-item");
            var dishNameLabel = dishItem.Q<Label>("dish-name");
            var dishIconElement = dishItem.Q<VisualElement>("dish-icon");
            var dishButton = dishItem.Q<Button>("dish-button");

            if (dishNameLabel != null)
            {
                dishNameLabel.text = dishVo.name;
            }

            if (dishIconElement != null)
            {
                dishIconElement.style.backgroundImage = new StyleBackground(dishVo.dishCurrencyId.GetIcon());
            }

            if (dishButton != null)
            {
                // The lambda captures this iteration's dishVo, so each button reports its own dish
                // id rather than the last one in the list.
                dishButton.clicked += () => OnDishClicked(dishVo.id);
            }

            _dishesContainer.Add(dishItem);
        }

        private void OnDishClicked(Uid dishId)
        {
            // Hiding first means Hide checks the recipe menu while it is still closed, so the
            // cursor state set here reflects the moment before the recipe menu is shown.
            Hide();
            
            // Open recipe menu for selected dish
            if (_recipeMenuController != null && _recipeMenuView != null)
            {
                _recipeMenuController.InitializeWithRecipe(_currentStationId, dishId);
                _recipeMenuView.Show();
            }
        }

        private void OnCloseClicked()
        {
            Hide();
        }

        public void Show()
        {
            // The cursor is freed before the root check, so even a window without a root leaves
            // the pointer visible and unlocked.
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;

            if (_root != null)
            {
                _root.style.display = DisplayStyle.Flex;
                RefreshUI();
                _uiWindowStateService?.SetOpen(UiWindowId.DishMenu, true);
                Debug.Log($"[DishMenuController] Window shown");
            }
            else
            {
                Debug.LogWarning("[DishMenuController] Show() called but _root is null. Cursor unlocked anyway.");
            }
        }

        public void Hide()
        {
            if (_root != null)
            {
                _root.style.display = DisplayStyle.None;
                _uiWindowStateService?.SetOpen(UiWindowId.DishMenu, false);

                // The cursor is relocked only when the recipe menu is not open, so closing this
                // window while a recipe menu is open keeps the pointer usable there.
                if (!_recipeMenuView.IsOpen())
                {
                    Cursor.visible = false;
                    Cursor.lockState = CursorLockMode.Locked;
                }

                Debug.Log($"[DishMenuController] Window hidden");
            }
        }

        public void Toggle()
        {
            if (_root != null)
            {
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
            // Only an inline Flex counts as open, and only Show sets it. A root that was never
            // shown reports closed.
            return _root != null && _root.style.display == DisplayStyle.Flex;
        }
    }
}
