/*
 * Unity component that gives its UIDocument a stamina-bar tree and connects it to the injected
 * StaminaBarController. Awake keeps the asset already set on the UIDocument if there is one.
 * Otherwise it loads one from Resources and assigns it while the GameObject is active in the
 * hierarchy, discarding any exception from that assignment. Start then hands rootVisualElement to
 * the controller. The controller's InitializeUI looks up the bar, cooldown overlay and label by
 * name and runs a first Refresh.
 */
using System;
using Cysharp.Threading.Tasks;
using Game.Services;
using Game.Weapons.Signals;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Hud
{
    /// <summary>
    /// View для stamina бара, 
    /// работает через UI Toolkit и StaminaBar.uxml
    /// </summary>
    [RequireComponent(typeof(UIDocument))]
    public sealed class StaminaBarView : MonoBehaviour
    {
        private const string StaminaBarUxmlPath = "Prefabs/Ui/Hud/StaminaBar";
        
        private UIDocument _uiDocument;
        private StaminaBarController _controller;

        [Inject]
        public void Construct(StaminaBarController controller)
        {
            _controller = controller;
        }

        private void Awake()
        {
            _uiDocument = GetComponent<UIDocument>();
            if (_uiDocument == null)
            {
                Debug.LogError("[StaminaBarView] UIDocument component not found!");
                return;
            }
            
            // Внутри должен быть стэмина-бар,
            // в противном случае, загружаем UI скрипт
            if (_uiDocument.visualTreeAsset != null)
            {
                // With a tree already present, no Resources lookup happens, so that tree must
                // contain an element named for the bar or the controller logs it as missing.
                return;
            }
            
            // The path is relative to a Resources folder and has no file extension, as
            // Resources.Load requires.
            var staminaBarAsset = Resources.Load<VisualTreeAsset>(StaminaBarUxmlPath);
            if (staminaBarAsset == null)
            {
                Debug.LogError($"[StaminaBarView] StaminaBar.uxml not found in Resources at '{StaminaBarUxmlPath}'!");
                return;
            }

            try
            {
                if (_uiDocument != null && gameObject.activeInHierarchy)
                {
                    _uiDocument.visualTreeAsset = staminaBarAsset;
                }
            }
            catch (Exception)
            {
            }
        }

        private void Start()
        {
            if (_uiDocument == null || _controller == null)
            {
                Debug.LogError("[StaminaBarView] Missing required components!");
                return;
            }
            
            // InitializeUI ends with Refresh, so the bar shows the current sprint state before the
            // first Tick.
            _controller.InitializeUI(_uiDocument.rootVisualElement);
        }
    }
}
