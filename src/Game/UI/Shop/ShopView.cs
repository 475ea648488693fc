/*
 * Loads the shop layout into this object's UIDocument in Awake. In Start it hands the root to the
 * injected ShopController once the root is attached to a panel, then hides the shop. It waits one
 * frame and checks only once more; if the panel is still missing then, the controller stays
 * uninitialized and its Show, Hide and Toggle do nothing. The public methods only forward to the
 * controller.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Shop
{
    [RequireComponent(typeof(UIDocument))]
    public class ShopView : MonoBehaviour
    {
        private UIDocument _uiDocument;
        private ShopController _controller;
        private SignalBus _signalBus;

        [Inject]
        public void Construct(ShopController controller, SignalBus signalBus)
        {
            _controller = controller;
            _signalBus = signalBus;
        }

        private void Awake()
        {
            _uiDocument = GetComponent<UIDocument>();
            if (_uiDocument == null)
            {
                Debug.LogError("[ShopView] UIDocument component not found!");
                return;
            }

            var visualTreeAsset = Resources.Load<VisualTreeAsset>("Prefabs/Ui/Shop/Shop");
            if (visualTreeAsset == null)
            {
                Debug.LogError("[ShopView] Shop.uxml not found in Resources!");
                return;
            }

            _uiDocument.visualTreeAsset = visualTreeAsset;
        }

        private void Start()
        {
            if (_uiDocument == null || _controller == null)
            {
                Debug.LogError("[ShopView] Missing required components!");
                return;
            }

            // The root may not be attached to a panel yet during Start; then it retries a frame
            // later.
            StartCoroutine(InitializeAfterFrame());
        }

        private System.Collections.IEnumerator InitializeAfterFrame()
        {
            // The controller's Show and Hide ignore roots without a panel, so it is initialized
            // only once the panel exists.
            if (_uiDocument == null || _controller == null)
                yield break;
            
            if (_uiDocument.rootVisualElement != null && _uiDocument.rootVisualElement.panel != null)
            {
                _controller.InitializeUI(_uiDocument.rootVisualElement);
                // InitializeUI does not hide the window, so this call closes it and locks the
                // cursor.
                _controller.Hide();
            }
            else
            {
                Debug.LogWarning("[ShopView] rootVisualElement или panel еще не готовы, повторная попытка через кадр");
                // Waits one frame before the only retry.
                yield return null;
                
                if (_uiDocument.rootVisualElement != null && _uiDocument.rootVisualElement.panel != null)
                {
                    _controller.InitializeUI(_uiDocument.rootVisualElement);
                    _controller.Hide();
                }
            }
        }

        public void Show()
        {
            // The null-conditional call means a call before injection does nothing instead of
            // throwing.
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
