/*
 * Loads the recipe menu layout into its UIDocument and passes show, hide and toggle calls on to
 * the injected RecipeMenuController. Awake assigns the tree asset. Start passes the root element
 * to the controller and hides the menu together with the inventory. While no controller has been
 * injected, the public methods do nothing and IsOpen reports the menu as closed.
 */
using Zenject;
using UnityEngine;
using UnityEngine.UIElements;

namespace Game.UI.DishMenu
{
    /// <summary>
    /// MonoBehaviour for RecipeMenu UI (UI Toolkit version)
    /// </summary>
    [RequireComponent(typeof(UIDocument))]
    public class RecipeMenuView : MonoBehaviour
    {
        private UIDocument _uiDocument;
        private RecipeMenuController _controller;

        [Inject]
        public void Construct(RecipeMenuController controller)
        {
            _controller = controller;
        }

        private void Awake()
        {
            _uiDocument = GetComponent<UIDocument>();
            
            if (_uiDocument == null)
            {
                Debug.LogError("[RecipeMenuView] UIDocument component not found!");
                return;
            }

            VisualTreeAsset visualTreeAsset = Resources.Load<VisualTreeAsset>("Prefabs/Ui/DishMenu/RecipeMenu");
            if (visualTreeAsset == null)
            {
                Debug.LogError("[RecipeMenuView] RecipeMenu.uxml not found in Resources!");
                return;
            }

            // The asset is assigned only while the object is active in the hierarchy. Any
            // exception thrown during assignment is caught and ignored, so Awake still completes.
            try
            {
                if (_uiDocument != null && this.gameObject.activeInHierarchy)
                {
                    _uiDocument.visualTreeAsset = visualTreeAsset;
                }
            }
            catch (System.Exception)
            {
            }
        }

        private void Start()
        {
            if (_uiDocument == null || _controller == null)
            {
                Debug.LogError("[RecipeMenuView] Missing required components!");
                return;
            }

            var root = _uiDocument.rootVisualElement;
            _controller.InitializeUI(root);
            // The menu starts hidden right after setup, with hideInventory set to true, the same
            // as the Hide method below.
            _controller.Hide(hideInventory: true);
        }

        /// <summary>
        /// Show recipe menu
        /// </summary>
        public void Show()
        {
            _controller?.Show();
        }

        /// <summary>
        /// Hide recipe menu
        /// </summary>
        public void Hide()
        {
            // Passes hideInventory: true, while Show and Toggle use whatever the controller does
            // by default.
            _controller?.Hide(hideInventory: true);
        }

        /// <summary>
        /// Toggle recipe menu
        /// </summary>
        public void Toggle()
        {
            _controller?.Toggle();
        }

        /// <summary>
        /// Is recipe menu open
        /// </summary>
        public bool IsOpen()
        {
            // Returns false when no controller has been injected.
            return _controller?.IsOpen() ?? false;
        }
    }
}
