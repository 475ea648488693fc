/*
 * Loads the dialog layout from Resources into the UIDocument in Awake, then hands the document's
 * root element to DialogController in Start. Start runs after Awake, so the tree asset is already
 * assigned when the root is read. If the document or the controller is missing, it logs an error
 * and the controller never receives a root.
 */
using Zenject;
using UnityEngine;
using UnityEngine.UIElements;

namespace Game.UI.Dialogs
{
    [RequireComponent(typeof(UIDocument))]
    public sealed class DialogView : MonoBehaviour
    {
        private UIDocument _uiDocument;
        private DialogController _controller;

        [Inject]
        public void Construct(DialogController controller)
        {
            _controller = controller;
        }

        private void Awake()
        {
            _uiDocument = GetComponent<UIDocument>();
            if (_uiDocument == null)
            {
                Debug.LogError("[DialogView] UIDocument component not found!");
                return;
            }

            // The path is relative to a Resources folder and is written without a file extension.
            VisualTreeAsset visualTreeAsset = Resources.Load<VisualTreeAsset>("Prefabs/Ui/Dialogs/DialogHud");
            if (visualTreeAsset == null)
            {
                Debug.LogError("[DialogView] DialogHud.uxml not found in Resources!");
                return;
            }

            _uiDocument.visualTreeAsset = visualTreeAsset;
        }

        private void Start()
        {
            if (_uiDocument == null || _controller == null)
            {
                Debug.LogError("[DialogView] Missing required components!");
                return;
            }

            _controller.InitializeUI(_uiDocument.rootVisualElement);
        }
    }
}
