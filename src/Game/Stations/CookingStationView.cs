/*
 * Shows a station's cooking progress and ready output, for the station that a parent
 * StationInteractable exposes. Binding is lazy: OnEnable and Update keep trying until the
 * interactable has a station, and then subscribe once to its state changes. State changes and
 * OnEnable force a full refresh, while Update refreshes every frame without force so the timer
 * fill keeps moving. UpdateUi shows the root while cooking or while any output is ready, toggles
 * the VFX, writes the summed output count, picks a dish icon and sets the timer fill. The icon
 * comes from an optional injected dish menu, then the dish id itself, then a single output key.
 */
using System;
using Core.IdMapping;
using Db.DishMenu;
using Game.Core.Uids;
using Game.Currency;
using Game.Interactables.Impls;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

namespace Game.Stations
{
    /// <summary>
    /// View-компонент для отображения состояния станции готовки.
    /// </summary>
    public class CookingStationView : MonoBehaviour
    {
        /// <summary>
        /// Each UI reference is null-checked before use, so any of them can be left unassigned.
        /// </summary>
        [Header("UI")]
        [SerializeField] private GameObject root;
        [SerializeField] private Image timerImage;
        [SerializeField] private Image dishIconImage;
        [SerializeField] private TMP_Text countText;

        [Header("VFX")]
        [SerializeField] private GameObject[] cookingVfxObjects;

        /// <summary>
        /// This field is optional, so ResolveDishIconSprite works without it by skipping the menu
        /// lookup and using the dish id's own icon.
        /// </summary>
        [Inject(Optional = true)]
        private IDishMenuBase _dishMenuBase;

        private StationInteractable _interactable;
        /// <summary>
        /// Assigned only in TryBindStation and never cleared here, so the binding happens at most
        /// once per component.
        /// </summary>
        private IStation _station;

        private void Awake()
        {
            _interactable = GetComponentInParent<StationInteractable>();
            // When no separate root is set, SetVisible toggles this GameObject itself, which also
            // disables this component and stops Update.
            if (root == null)
            {
                root = gameObject;
            }
        }

        private void OnEnable()
        {
            TryBindStation();
            // This refresh is forced so the timer resets to full when not cooking; with no station
            // bound yet, UpdateUi hides the root.
            UpdateUi(true);
        }

        /// <summary>
        /// Only unsubscribes, and only when root is a separate object. When root is this object,
        /// the handler stays subscribed so a state change can show the view again.
        /// _station stays set, so TryBindStation returns early on the next OnEnable.
        /// </summary>
        private void OnDisable()
        {
            if (_station != null && root != gameObject)
            {
                _station.OnStateChanged -= OnStationStateChanged;
            }
        }

        private void OnDestroy()
        {
            // Unsubscribes whatever the root is, which covers the case that OnDisable skips.
            if (_station != null)
            {
                _station.OnStateChanged -= OnStationStateChanged;
            }
        }

        private void Update()
        {
            if (_station == null)
            {
                // Binding is retried every frame, and frames before the interactable exposes a
                // station do nothing.
                TryBindStation();
                if (_station == null)
                {
                    return;
                }
            }

            UpdateUi(false);
        }

        private void TryBindStation()
        {
            if (_station != null)
            {
                return;
            }

            if (_interactable == null)
            {
                // Awake may not have found the interactable, so the parent search is repeated
                // here.
                _interactable = GetComponentInParent<StationInteractable>();
            }

            var interactableStation = _interactable != null ? _interactable.Station : null;
            if (interactableStation == null)
            {
                return;
            }

            _station = interactableStation;
            // The early return at the top keeps this handler from being added a second time.
            _station.OnStateChanged += OnStationStateChanged;
        }

        private void OnStationStateChanged(StationState _)
        {
            UpdateUi(true);
        }

        private void UpdateUi(bool force)
        {
            if (_station == null)
            {
                SetVisible(false);
                return;
            }

            var state = _station.State;
            var readyCount = GetReadyCount(state);
            // Cooking needs a positive finish time as well; a processing station with
            // FinishUnixTimeMs 0 and 2 ready items shows the count but no timer and no VFX.
            var isCooking = state.IsProcessing && state.FinishUnixTimeMs > 0;
            var shouldShow = isCooking || readyCount > 0;
            SetVisible(shouldShow);
            // This runs before the early return, so the VFX are also switched off when the view
            // hides.
            SetCookingVfxActive(isCooking);

            if (!shouldShow)
            {
                return;
            }

            if (countText != null)
            {
                countText.text = readyCount.ToString();
            }

            if (dishIconImage != null)
            {
                var dishIconSprite = ResolveDishIconSprite(state);
                dishIconImage.sprite = dishIconSprite;
                // The image is disabled when no sprite resolves, rather than shown with an empty
                // sprite.
                dishIconImage.enabled = dishIconSprite != null;
            }

            if (timerImage != null)
            {
                timerImage.gameObject.SetActive(isCooking);

                if (isCooking)
                {
                    // Falls back to 1000 ms when the step duration is not positive, which keeps
                    // the division below from using zero.
                    var duration = state.ProcessStepDurationMs > 0 ? state.ProcessStepDurationMs : 1000L;
                    // Fill is the share of one step still left: finishing 3000 ms from now with a
                    // 10000 ms step gives 0.3, and a finish time already passed clamps to 0.
                    var remaining = (state.FinishUnixTimeMs - DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()) / (float)duration;
                    timerImage.fillAmount = Mathf.Clamp01(remaining);
                }
                else if (force)
                {
                    // The fill is reset only on forced refreshes, which come from OnEnable and
                    // state changes.
                    timerImage.fillAmount = 1f;
                }
            }
        }

        private void SetVisible(bool visible)
        {
            if (root != null && root.activeSelf != visible)
            {
                root.SetActive(visible);
            }
        }

        private void SetCookingVfxActive(bool active)
        {
            if (cookingVfxObjects == null || cookingVfxObjects.Length == 0)
            {
                return;
            }

            for (var i = 0; i < cookingVfxObjects.Length; i++)
            {
                var vfxObject = cookingVfxObjects[i];
                if (vfxObject == null)
                {
                    continue;
                }

                if (vfxObject.activeSelf != active)
                {
                    vfxObject.SetActive(active);
                }
            }
        }

        /// <summary>
        /// Sums the amounts under every output key, so {A: 2, B: 3} gives 5, and null or empty
        /// output gives 0.
        /// </summary>
        private long GetReadyCount(StationState state)
        {
            if (state.Output == null || state.Output.Count == 0)
            {
                return 0;
            }

            long total = 0;
            foreach (var pair in state.Output)
            {
                total += pair.Value;
            }

            return total;
        }

        private Sprite ResolveDishIconSprite(StationState state)
        {
            // The active process id wins, and the last cooked dish is used only when
            // ActiveProcessId is default.
            var processedDishId = state.ActiveProcessId != default(Uid)
                ? state.ActiveProcessId
                : state.LastCookDishId;

            if (processedDishId != default(Uid) && processedDishId != Uid.Empty && _dishMenuBase != null)
            {
                var dish = _dishMenuBase.GetDish(processedDishId);
                if (dish != null && dish.id != Uid.Empty)
                {
                    // With a menu entry, the icon comes from the dish's currency id, not from the
                    // dish id.
                    var dishCurrencyUidFromDishMenu = dish.dishCurrencyId;
                    return dishCurrencyUidFromDishMenu.GetIcon();
                }
            }

            if (processedDishId != default(Uid) && processedDishId != Uid.Empty)
            {
                return processedDishId.GetIcon();
            }

            // Only an output with exactly one entry gives an icon, and the loop returns on its
            // single key.
            if (state.Output != null && state.Output.Count == 1)
            {
                foreach (var outputPair in state.Output)
                {
                    return outputPair.Key.GetIcon();
                }
            }

            return null;
        }
    }
}
