/*
 * Unity component that loads the inventory UI tree into its UIDocument and forwards show, hide and
 * toggle requests to the injected InventoryController. Awake always assigns the Resources asset,
 * replacing any tree set on the component. Start passes the root and this view's Uid to the
 * controller and then hides it, so the inventory starts closed.
 */
using Game.Core.Uids;
using Core.IdMapping;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Inventory
{
    /// <summary>
    /// UI View для инвентаря - работает только с UIToolkit
    /// Controller инжектится через Zenject
    /// </summary>
    [RequireComponent(typeof(UIDocument))]
    public class InventoryView : MonoBehaviour
    {
        /// <summary>
        /// Serialized string identifier. InventoryUid converts it into a Uid through
        /// UidMappingService each time the property is read.
        /// </summary>
        [SerializeField] private string uid;
        
        public Uid InventoryUid => UidMappingService.GetOrCreateUid(uid);
        private UIDocument _uiDocument;
        private InventoryController _controller;
        private SignalBus _signalBus;

        [Inject]
        public void Construct(InventoryController controller, SignalBus signalBus)
        {
            _controller = controller;
            _signalBus = signalBus;
        }

        private void Awake()
        {
            _uiDocument = GetComponent<UIDocument>();
            if (_uiDocument == null)
            {
                Debug.LogError("[InventoryView] UIDocument component not found!");
                return;
            }
            
            var visualTreeAsset = Resources.Load<VisualTreeAsset>("Prefabs/Ui/Inventory/Inventory");
            if (visualTreeAsset == null)
            {
                Debug.LogError("[InventoryView] Inventory.uxml not found in Resources!");
                return;
            }

            // This runs even when a tree is already set, so the asset from Resources always wins.
            _uiDocument.visualTreeAsset = visualTreeAsset;
        }

        private void Start()
        {
            if (_uiDocument == null || _controller == null)
            {
                Debug.LogError("[InventoryView] Missing required components!");
                return;
            }

            // Получаем root UI element
            var root = _uiDocument.rootVisualElement;
            
            // Инициализируем UI через контроллер
            _controller.InitializeUI(root, InventoryUid);
            
            // Скрываем инвентарь сразу после создания, чтобы модалка не показывалась автоматически
            _controller.Hide();
        }
        
        /// <summary>
        /// Показать инвентарь
        /// </summary>
        public void Show()
        {
            // The null-conditional call does nothing when no controller was injected, instead of
            // throwing.
            _controller?.Show();
        }
        
        /// <summary>
        /// Скрыть инвентарь
        /// </summary>
        public void Hide()
        {
            // Does nothing when no controller was injected.
            _controller?.Hide();
        }
        
        /// <summary>
        /// Переключить видимость инвентаря
        /// </summary>
        public void Toggle()
        {
            // Does nothing when no controller was injected; otherwise the controller decides the
            // new state.
            _controller?.Toggle();
        }
    }
}
