/*
 * Hosts the version HUD. Awake gives the UIDocument the version UXML unless a tree is already
 * assigned, and Start passes the root to the injected VersionController, which fills in the
 * version text.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Hud
{
    [RequireComponent(typeof(UIDocument))]
    public sealed class VersionView : MonoBehaviour
    {
        private const string VersionUxmlPath = "Prefabs/Ui/Hud/Version";

        private UIDocument _uiDocument;
        private VersionController _controller;

        [Inject]
        public void Construct(VersionController controller)
        {
            _controller = controller;
        }

        private void Awake()
        {
            _uiDocument = GetComponent<UIDocument>();
            if (_uiDocument == null)
            {
                Debug.LogError("[VersionView] UIDocument component not found!");
                return;
            }

            // Check if VisualTreeAsset is already set
            if (_uiDocument.visualTreeAsset != null)
            {
                // A tree assigned in the inspector takes precedence, and the Resources asset is
                // loaded only as a fallback.
                return;
            }

            // Load VisualTreeAsset from Resources
            var visualTreeAsset = Resources.Load<VisualTreeAsset>(VersionUxmlPath);
            if (visualTreeAsset == null)
            {
                Debug.LogError($"[VersionView] Version.uxml not found in Resources at '{VersionUxmlPath}'!");
                return;
            }

            // Safety check: ensure _uiDocument is still valid before setting
            try
            {
                if (_uiDocument != null && gameObject.activeInHierarchy)
                {
                    // Any exception from this assignment is caught without logging, so a failure
                    // here shows up later only as the controller's missing-label warning.
                    _uiDocument.visualTreeAsset = visualTreeAsset;
                }
            }
            catch (System.Exception)
            {
                // UIDocument was destroyed, this is normal during scene cleanup/transitions
            }
        }

        private void Start()
        {
            // Both the UIDocument and the injected controller must be present. Otherwise the
            // version label is never filled.
            if (_uiDocument == null || _controller == null)
            {
                Debug.LogError("[VersionView] Missing required components!");
                return;
            }

            // Initialize UI
            _controller.InitializeUI(_uiDocument.rootVisualElement);
        }
    }
}
