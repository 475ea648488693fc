/*
 * Connects the order menu's UIDocument to OrderMenuController. Awake loads the menu layout from
 * Resources into the attached UIDocument; Start, which needs both the document and the injected
 * controller, hands the root to InitializeUI and hides the menu. Show, Hide and Toggle forward to
 * the controller and do nothing before injection.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.OrderMenu
{
    [RequireComponent(typeof(UIDocument))]
    public class OrderMenuView : MonoBehaviour
    {
        private UIDocument _uiDocument;
        private OrderMenuController _controller;

        [Inject]
        public void Construct(OrderMenuController controller)
        {
            _controller = controller;
        }

        private void Awake()
        {
            _uiDocument = GetComponent<UIDocument>();
            if (_uiDocument == null)
            {
                Debug.LogError("[OrderMenuView] UIDocument component not found!");
                return;
            }

            var visualTreeAsset = Resources.Load<VisualTreeAsset>("Prefabs/Ui/OrderMenu/OrderMenu");
            if (visualTreeAsset == null)
            {
                Debug.LogError("[OrderMenuView] OrderMenu.uxml not found in Resources!");
                return;
            }

            _uiDocument.visualTreeAsset = visualTreeAsset;
        }

        private void Start()
        {
            if (_uiDocument == null || _controller == null)
            {
                Debug.LogError("[OrderMenuView] Missing required components!");
                return;
            }

            var root = _uiDocument.rootVisualElement;
            
            _controller.InitializeUI(root);
            // Gives the root an explicit None display, so the first O press opens the menu.
            _controller.Hide();
        }

        public void Show()
        {
            _controller?.Show();
        }

        public void Hide()
        {
            _controller?.Hide();
        }

        public void Toggle()
        {
            _controller?.Toggle();
        }
    }
}
