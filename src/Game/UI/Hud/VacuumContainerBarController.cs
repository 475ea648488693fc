/*
 * Keeps a capacity bar and its "current / max" label in step with vacuum container signals from
 * the Zenject SignalBus. Initialize subscribes both handlers and Dispose unsubscribes them.
 * Signals may arrive before a view calls InitializeUI, so the latest visibility and capacity
 * values are held in pending fields and applied once the elements are found. UpdateUI skips
 * repeated identical values and writes the bar on a 0–100 scale.
 */
using System;
using Game.Weapons.Signals;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Hud
{
    /// <summary>
    /// HUD controller for the vacuum container capacity bar.
    /// </summary>
    public sealed class VacuumContainerBarController : IInitializable, IDisposable
    {
        private readonly SignalBus _signalBus;

        private VisualElement _root;
        private ProgressBar _bar;
        private Label _label;

        private int _pendingCurrent;
        private int _pendingMax;
        /// <summary>
        /// Set only while a capacity signal has arrived but has not been drawn; a later early
        /// signal overwrites the stored values.
        /// </summary>
        private bool _hasPending;
        private bool _pendingVisible;
        private const float Epsilon = 0.001f;
        /// <summary>
        /// The int.MinValue sentinels make the first UpdateUI call draw, whatever values it
        /// receives.
        /// </summary>
        private int _lastCurrent = int.MinValue;
        private int _lastMax = int.MinValue;

        public VacuumContainerBarController(SignalBus signalBus)
        {
            _signalBus = signalBus;
        }

        public void Initialize()
        {
            _signalBus.Subscribe<UpdateVacuumContainerCapacitySignal>(OnUpdateVacuumContainerCapacitySignal);
            _signalBus.Subscribe<VacuumContainerBarVisibleSignal>(OnVacuumContainerBarVisible);
        }

        public void Dispose()
        {
            _signalBus.Unsubscribe<UpdateVacuumContainerCapacitySignal>(OnUpdateVacuumContainerCapacitySignal);
            _signalBus.Unsubscribe<VacuumContainerBarVisibleSignal>(OnVacuumContainerBarVisible);
        }

        public void InitializeUI(VisualElement root)
        {
            _root = root;
            _bar = root.Q<ProgressBar>("vacuum-container-bar");
            _label = root.Q<Label>("vacuum-capacity-label");

            if (_bar == null)
            {
                Debug.LogError("[VacuumContainerBarController] Vacuum container bar not found in UXML!");
                return;
            }

            // Hidden until a visibility signal shows it.
            _root.style.display = _pendingVisible ? DisplayStyle.Flex : DisplayStyle.None;

            // If values were published before UI was ready, apply them now.
            ApplyIfPending();
        }

        private void OnVacuumContainerBarVisible(VacuumContainerBarVisibleSignal signal)
        {
            // A visibility signal that arrives before InitializeUI is kept and applied there.
            _pendingVisible = signal.Visible;
            if (_root == null)
                return;

            _root.style.display = signal.Visible ? DisplayStyle.Flex : DisplayStyle.None;
        }

        private void OnUpdateVacuumContainerCapacitySignal(UpdateVacuumContainerCapacitySignal signal)
        {
            // Checking _bar rather than _root also keeps values pending when InitializeUI ran but
            // found no bar, so UpdateUI never writes to a null bar.
            if (_bar == null)
            {
                // Store and apply later once UI root is ready.
                _pendingCurrent = signal.Current;
                _pendingMax = signal.Max;
                _hasPending = true;
                return;
            }

    
            UpdateUI(signal.Current, signal.Max);
        }

        private void ApplyIfPending()
        {
            if (!_hasPending)
                return;

            // The flag is cleared before drawing so pending values are applied at most once.
            _hasPending = false;
            UpdateUI(_pendingCurrent, _pendingMax);
        }

        private void UpdateUI(int current, int max)
        {
            if (_lastCurrent == current && _lastMax == max)
                return;

            _lastCurrent = current;
            _lastMax = max;

            if (_label != null)
                _label.text = $"{current} / {max}";

            // An empty container, a zero maximum or negative numbers show an empty bar, while the
            // label still prints the raw numbers, for example "-1 / 0".
            if (max <= 0 || current <= 0)
            {
                _bar.value = 0f;
                return;
            }

            // Current is clamped to max, so 12 of 10 shows a full bar. Example: 3 of 8 gives
            // 0.375, written as 37.5. Ratios under 0.001, which need a max above 1000 once current
            // is at least 1, are written as zero.
            float normalized = Mathf.Clamp(current, 0, max) / (float)max;
            if (normalized < Epsilon)
                normalized = 0f;
            _bar.value = normalized * 100f;
        }
    }
}
