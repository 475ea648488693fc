using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Quests
{
    /// <summary>
    /// View для журнала квестов.
    /// </summary>
    [RequireComponent(typeof(UIDocument))]
    public class QuestJournalView : MonoBehaviour
    {
        private UIDocument _uiDocument;
        private QuestJournalController _controller;

        [Inject]
        public void Construct(QuestJournalController controller)
        {
            _controller = controller;
        }

        private void Awake()
        {
            _uiDocument = GetComponent<UIDocument>();
            if (_uiDocument == null)
            {
                Debug.LogError("[QuestJournalView] UIDocument component not found!");
                return;
            }

            // Загружаем UXML файл квест-журнала (не PanelSettings!)
            var uxmlAsset = Resources.Load<VisualTreeAsset>("Prefabs/Ui/Quests/QuestJournal");
            if (uxmlAsset == null)
            {
                Debug.LogError("[QuestJournalView] QuestJournal.uxml not found in Resources!");
                return;
            }

            _uiDocument.visualTreeAsset = uxmlAsset;
        }

        private void Start()
        {
            // If Awake failed or injection did not happen, the controller is never bound to a root
            // and Show, Hide and Toggle on the controller do nothing because its root is null.
            if (_uiDocument == null || _controller == null)
            {
                Debug.LogError("[QuestJournalView] Missing required components!");
                return;
            }

            // Получаем root visual element
            var root = _uiDocument.rootVisualElement;
            
            // Инициализируем контроллер с root элементом
            _controller.InitializeUI(root);

            // Начинаем с закрытого состояния
            _controller.Hide();
        }

        /// <summary>
        /// Внешний интерфейс для открытия журнала.
        /// </summary>
        public void Show()
        {
            _controller?.Show();
        }

        /// <summary>
        /// Внешний интерфейс для закрытия журнала.
        /// </summary>
        public void Hide()
        {
            _controller?.Hide();
        }

        /// <summary>
        /// Внешний интерфейс для переключения состояния журнала.
        /// </summary>
        public void Toggle()
        {
            _controller?.Toggle();
        }
    }
}
