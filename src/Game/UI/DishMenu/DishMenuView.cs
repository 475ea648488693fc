/*
 * Acts as the MonoBehaviour side of the dish menu. Awake loads the window's UXML into the
 * UIDocument, Start hands the resulting root to the injected controller and hides the window, and
 * the public methods forward to that controller.
 */
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
using Game.Core.Uids;
using Game.Interactables.Data;

namespace Game.UI.DishMenu
{
    [RequireComponent(typeof(UIDocument))]
    public class DishMenuView : MonoBehaviour
    {
        private UIDocument _uiDocument;
        private DishMenuController _controller;

        [Inject]
        public void Construct(DishMenuController controller)
        {
            _controller = controller;
        }

        private void Awake()
        {
            _uiDocument = GetComponent<UIDocument>();
            
            if (_uiDocument == null)
            {
                Debug.LogError("[DishMenuView] UIDocument component not found!");
                return;
            }

            // The asset is loaded on every Awake and replaces any tree already assigned to the
            // UIDocument.
            var visualTreeAsset = Resources.Load<VisualTreeAsset>("Prefabs/Ui/DishMenu/DishMenu");
            if (visualTreeAsset == null)
            {
                Debug.LogError("[DishMenuView] DishMenu.uxml not found in Resources!");
                return;
            }

            // Safety check: ensure _uiDocument is still valid before setting
            try
            {
                // Any exception from the assignment is caught and not logged.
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
            if (_uiDocument == null || _controller == null)
            {
                Debug.LogError("[DishMenuView] Missing required components!");
                return;
            }

            // The root is read in Start, after Awake has assigned the tree. The Hide that follows
            // sets display to None, so Toggle shows the window on its first use.
            var root = _uiDocument.rootVisualElement;
            _controller.InitializeUI(root);

            // Initialize as hidden by default (not visible at start)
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

        public bool IsOpen()
        {
            // Without an injected controller every call is a no-op and the window reports closed.
            return _controller?.IsOpen() ?? false;
        }

        public void InitializeAndShow(Uid stationId)
        {
            if (_controller != null)
            {
                // The station is stored before Show, so the refresh inside Show lists that
                // station's dishes. The list is therefore rebuilt twice.
                _controller.InitializeWithStation(stationId);
                _controller.Show();
            }
        }
    }
}
