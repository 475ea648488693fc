/*
 * Loads the quit confirmation layout from Resources into this object's UIDocument in Awake. In
 * Start it hands the resulting root to the controller injected through Construct. The tree asset
 * must be assigned before Start reads rootVisualElement.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.QuitConfirm
{
    [RequireComponent(typeof(UIDocument))]
    public sealed class QuitConfirmView : MonoBehaviour
    {
        private UIDocument _uiDocument;
        private QuitConfirmController _controller;

        [Inject]
        public void Construct(QuitConfirmController controller)
        {
            _controller = controller;
        }

        private void Awake()
        {
            _uiDocument = GetComponent<UIDocument>();

            if (_uiDocument == null)
            {
                Debug.LogError("[QuitConfirmView] UIDocument component not found!");
                return;
            }

            var visualTreeAsset = Resources.Load<VisualTreeAsset>("Prefabs/Ui/QuitConfirm/QuitConfirmHud");

            if (visualTreeAsset == null)
            {
                Debug.LogError("[QuitConfirmView] QuitConfirmHud.uxml not found in Resources!");
                return;
            }

            _uiDocument.visualTreeAsset = visualTreeAsset;
        }

        private void Start()
        {
            // If Awake returned early or injection did not run, the controller is never
            // initialized, and its Show and Hide only log warnings.
            if (_uiDocument == null || _controller == null)
            {
                Debug.LogError("[QuitConfirmView] Missing required components!");
                return;
            }

            Debug.Log("[QuitConfirmView] InitializeUI");

            _controller.InitializeUI(_uiDocument.rootVisualElement);
        }
    }
}
