/*
 * Attaches the recycling layout to this object's UI document and hands its root to the injected
 * controller. Awake assigns the layout before Start reads the root, then Start binds the
 * controller and hides the window. Show, Hide and Toggle just pass on to the controller.
 */
using Game.UI.MeatRecycling;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.MeatRecycling
{
    [RequireComponent(typeof(UIDocument))]
    public class MeatRecyclingView : MonoBehaviour
    {
        private UIDocument _uiDocument;
        private MeatRecyclingController _controller;

        /// <summary>
        /// Called by Zenject injection; if it has not run before Start, binding is skipped and the
        /// forwarded calls do nothing.
        /// </summary>
        [Inject]
        public void Construct(MeatRecyclingController controller)
        {
            _controller = controller;
        }

        private void Awake()
        {
            _uiDocument = GetComponent<UIDocument>();

            if (_uiDocument == null)
            {
                Debug.LogError("[MeatRecyclingView] UIDocument component not found!");
                return;
            }

            var template = Resources.Load<VisualTreeAsset>("Prefabs/Ui/MeatRecycling/MeatRecycling");

            if (template == null)
            {
                Debug.LogError("[MeatRecyclingView] MeatRecycling.uxml not found in Resources!");
                return;
            }

            _uiDocument.visualTreeAsset = template;
        }

        private void Start()
        {
            if (_uiDocument == null || _controller == null)
            {
                Debug.LogError("[MeatRecyclingView] Missing required components!");
                return;
            }

            var root = _uiDocument.rootVisualElement;
            _controller.InitializeUI(root);
            // Starts hidden, which also sets the display style that Toggle and IsOpen read.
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
