/*
 * Unity component that makes sure its UIDocument has the interact-hint tree and connects it to the
 * injected InteractHintController. Awake keeps a tree already set on the component and otherwise
 * loads one from Resources while the GameObject is active in the hierarchy. Start passes
 * rootVisualElement to the controller, whose InitializeUI looks up the hint elements by name.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Hud
{
    [RequireComponent(typeof(UIDocument))]
    public sealed class InteractHintView : MonoBehaviour
    {
        private const string InteractHintUxmlPath = "Prefabs/Ui/Hud/InteractHint";

        private UIDocument _uiDocument;
        private InteractHintController _controller;

        [Inject]
        public void Construct(InteractHintController controller)
        {
            _controller = controller;
        }

        private void Awake()
        {
            _uiDocument = GetComponent<UIDocument>();
            if (_uiDocument == null)
            {
                Debug.LogError("[InteractHintView] UIDocument component not found!");
                return;
            }

            // A tree assigned on the UIDocument takes precedence; the Resources asset is only a
            // fallback.
            if (_uiDocument.visualTreeAsset != null)
                return;

            var interactHintAsset = Resources.Load<VisualTreeAsset>(InteractHintUxmlPath);
            if (interactHintAsset == null)
            {
                Debug.LogError("[InteractHintView] InteractHint.uxml not found in Resources at 'Prefabs/Ui/Hud/InteractHint'!");
                return;
            }

            try
            {
                if (_uiDocument != null && gameObject.activeInHierarchy)
                    _uiDocument.visualTreeAsset = interactHintAsset;
            }
            catch (Exception)
            {
                // Ignore early assignment failure.
            }
        }

        private void Start()
        {
            if (_uiDocument == null || _controller == null)
            {
                Debug.LogError("[InteractHintView] Missing required components!");
                return;
            }

            // Until this runs, SetHint requests are still recorded by the controller but nothing
            // is drawn. The next Tick after setup shows any stored hint.
            _controller.InitializeUI(_uiDocument.rootVisualElement);
        }
    }
}
