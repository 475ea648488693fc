/*
 * Prepares the HUD bar for the vacuum container and hands it to its controller. Awake fills the
 * UIDocument from Resources only when no tree is assigned yet. Start then adds the stylesheet,
 * sets the icon texture and finally passes the root to the controller's InitializeUI. A missing
 * stylesheet or icon is logged and skipped, so the controller is still initialised without them.
 */
using System;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Hud
{
    [RequireComponent(typeof(UIDocument))]
    public sealed class VacuumContainerBarView : MonoBehaviour
    {
        private const string VacuumContainerBarUxmlPath = "Prefabs/Ui/Hud/VacuumContainerBar";
        /// <summary>
        /// This is the same path as the UXML. Resources.Load picks the asset by the requested type,
        /// so one path serves both the VisualTreeAsset and the StyleSheet.
        /// </summary>
        private const string VacuumContainerBarUssPath = "Prefabs/Ui/Hud/VacuumContainerBar";
        private const string VacuumContainerIconPath = "Images/Currency/Ingredients/MeatBriquettetIcon";

        private UIDocument _uiDocument;
        private VacuumContainerBarController _controller;

        [Inject]
        public void Construct(VacuumContainerBarController controller)
        {
            _controller = controller;
        }

        private void Awake()
        {
            _uiDocument = GetComponent<UIDocument>();
            if (_uiDocument == null)
            {
                Debug.LogError("[VacuumContainerBarView] UIDocument component not found!");
                return;
            }

            // Check if VisualTreeAsset is already set
            if (_uiDocument.visualTreeAsset != null)
            {
                return;
            }

            // Load VisualTreeAsset from Resources
            var visualTreeAsset = Resources.Load<VisualTreeAsset>(VacuumContainerBarUxmlPath);
            if (visualTreeAsset == null)
            {
                Debug.LogError($"[VacuumContainerBarView] VacuumContainerBar.uxml not found in Resources at '{VacuumContainerBarUxmlPath}'!");
                return;
            }

            // Safety check: ensure _uiDocument is still valid before setting
            try
            {
                if (_uiDocument != null && gameObject.activeInHierarchy)
                {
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
            // A missing UIDocument or injection ends Start before any asset is loaded, so the
            // controller is never handed a root.
            if (_uiDocument == null || _controller == null)
            {
                Debug.LogError("[VacuumContainerBarView] Missing required components!");
                return;
            }

            // Load and add StyleSheet
            var styleSheet = Resources.Load<StyleSheet>(VacuumContainerBarUssPath);
            if (styleSheet == null)
            {
                Debug.LogError($"[VacuumContainerBarView] VacuumContainerBar.uss not found in Resources at '{VacuumContainerBarUssPath}'!");
            }
            else
            {
                // The stylesheet is attached to the root at runtime, so its rules apply whether
                // the tree came from the inspector or from Awake.
                _uiDocument.rootVisualElement.styleSheets.Add(styleSheet);
            }

            // Set icon texture
            var iconImage = _uiDocument.rootVisualElement.Q<Image>("vacuum-container-icon");
            // Without a vacuum-container-icon element the texture is not loaded at all. In both
            // cases the controller receives the root afterwards.
            if (iconImage != null)
            {
                var iconTexture = Resources.Load<Texture2D>(VacuumContainerIconPath);
                if (iconTexture == null)
                {
                    Debug.LogError($"[VacuumContainerBarView] Icon texture not found in Resources at '{VacuumContainerIconPath}'!");
                }
                else
                {
                    iconImage.image = iconTexture;
                    // ScaleToFit scales the texture to fit inside the element while keeping its
                    // aspect ratio.
                    iconImage.scaleMode = ScaleMode.ScaleToFit;
                }
            }

            // Initialize UI
            _controller.InitializeUI(_uiDocument.rootVisualElement);
        }
    }
}
