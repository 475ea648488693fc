/*
 * Hosts the hotbar. Awake loads the hotbar UXML from Resources into the attached UIDocument, and
 * Zenject supplies the controller through Construct. Start checks both, then passes the document
 * root and the inventory uid to the controller and shows it.
 */
namespace Game.UI.Inventory
{
    using global::Core.IdMapping;
    using Core.Uids;
    using UnityEngine;
    using UnityEngine.UIElements;
    using Zenject;

    [RequireComponent(typeof(UIDocument))]
    public class InventoryFastView : MonoBehaviour
    {
        private UIDocument _uiDocument;
        private InventoryFastController _controller;

        [SerializeField] 
        private string uid;
        /// <summary>
        /// The serialized string is converted through UidMappingService on every read of this
        /// property.
        /// </summary>
        public Uid InventoryUid => UidMappingService.GetOrCreateUid(uid);

        [Inject]
        public void Construct(InventoryFastController controller)
        {
            _controller = controller;
        }

        private void Awake()
        {
            _uiDocument = GetComponent<UIDocument>();
            
            if (_uiDocument == null)
            {
                Debug.LogError("[InventoryFastView] UIDocument component not found!");
                return;
            }
            
            // Загружаем UXML как ресурс
            VisualTreeAsset uxmlAsset = Resources.Load<VisualTreeAsset>("Prefabs/Ui/Inventory/InventoryFast");
            
            if (uxmlAsset == null)
            {
                Debug.LogError("[InventoryFastView] InventoryFast.uxml not found in Resources!");
                return;
            }
            
            _uiDocument.visualTreeAsset = uxmlAsset;
        }

        private void Start()
        {
            if (_uiDocument == null || _controller == null)
            {
                Debug.LogError("[InventoryFastView] Missing required components!");
                return;
            }

            VisualElement root = _uiDocument.rootVisualElement;
            _controller.InitializeUI(root, InventoryUid);
            _controller.Show();
        }
        
        /// <summary>
        /// The null-conditional calls make Show and Hide do nothing until a controller has been
        /// injected.
        /// </summary>
        public void Show() => _controller?.Show();
        public void Hide() => _controller?.Hide();
    }
}
