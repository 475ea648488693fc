/*
 * Unity component that makes sure its UIDocument has a visual tree and then hands the document's
 * root to the injected CrosshairController. Awake keeps a tree already set on the component and
 * only otherwise loads one from Resources. Start checks that both the document and the injected
 * controller are present before passing rootVisualElement on.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Hud
{
    [RequireComponent(typeof(UIDocument))]
    public sealed class CrosshairView : MonoBehaviour
    {
        private const string CrosshairUxmlPath = "Prefabs/Ui/Hud/Crosshair";

        private UIDocument _uiDocument;
        private CrosshairController _controller;

        [Inject]
        public void Construct(CrosshairController controller)
        {
            _controller = controller;
        }

        private void Awake()
        {
            _uiDocument = GetComponent<UIDocument>();
            if (_uiDocument == null)
            {
                Debug.LogError("[CrosshairView] UIDocument component not found!");
                return;
            }

            // An asset already assigned on the UIDocument takes precedence; the Resources copy is
            // only a fallback.
            if (_uiDocument.visualTreeAsset != null)
                return;

            var crosshairAsset = Resources.Load<VisualTreeAsset>(CrosshairUxmlPath);
            if (crosshairAsset == null)
            {
                Debug.LogError("[CrosshairView] Crosshair.uxml not found in Resources at 'Prefabs/Ui/Hud/Crosshair'!");
                return;
            }

            try
            {
                if (_uiDocument != null && gameObject.activeInHierarchy)
                    _uiDocument.visualTreeAsset = crosshairAsset;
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
                Debug.LogError("[CrosshairView] Missing required components!");
                return;
            }

            // If Awake failed or injection never happened, this call is skipped after the logged
            // error, and the controller's Tick keeps returning early because its root stays null.
            _controller.InitializeUI(_uiDocument.rootVisualElement);
        }
    }
}
