/*
 * In Start, after Awake has cached the document, hands the UIDocument's root element to the
 * injected marker controller, which then builds its container and starts listening for quest
 * changes. It does nothing if the document, the controller or the root is missing.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Quests
{
    [RequireComponent(typeof(UIDocument))]
    public class QuestMarkerView : MonoBehaviour
    {
        private UIDocument _uiDocument;
        private QuestMarkerController _controller;

        [Inject]
        public void Construct(QuestMarkerController controller)
        {
            _controller = controller;
        }

        private void Awake()
        {
            _uiDocument = GetComponent<UIDocument>();
        }

        private void Start()
        {
            if (_uiDocument == null || _controller == null)
            {
                return;
            }

            var root = _uiDocument.rootVisualElement;

            if (root == null)
            {
                return;
            }

            _controller.InitializeUI(root);
        }
    }
}
