/*
 * Shows one interaction hint, with an optional second line and an optional radial progress ring,
 * chosen from requests that several callers may post at once. Each caller keys its request by a
 * source object: SetHint and SetHintWithProgress replace that source's request, Clear removes it,
 * and the highest-priority request is displayed. ApplyIfNeeded recomputes the display after every
 * change and on each Tick, so a blocking window opening or closing hides or restores the hint
 * without callers acting. The _applied fields cache what was last written, so unchanged text,
 * progress and visibility are not rewritten. Nothing shows until InitializeUI finds all four
 * elements.
 */
using System.Collections.Generic;
using Game.Services;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Hud
{
    public sealed class InteractHintController : ITickable
    {
        /// <summary>
        /// Key used when a caller passes a null source or calls the one-argument overloads, so all
        /// such calls share one slot and overwrite each other.
        /// </summary>
        private static readonly object DefaultSource = new object();
        private const int DefaultPriority = 50;

        private readonly IUiBlockingWindowsService _uiBlockingWindowsService;

        private VisualElement _root;
        private VisualElement _container;
        private VisualElement _progressContainer;
        private RadialProgressElement _progressElement;
        private Label _labelPrimary;
        private Label _labelSecondary;

        private bool _appliedVisible;
        private string _appliedPrimary;
        private string _appliedSecondary;
        /// <summary>
        /// A negative value marks that no progress is on screen, so the next request with a
        /// progress of zero or more is always written to the ring.
        /// </summary>
        private float _appliedProgress = -1f;

        /// <summary>
        /// Holds one entry per source; a later request from the same source replaces the earlier
        /// one.
        /// </summary>
        private readonly Dictionary<object, HintRequest> _requests = new Dictionary<object, HintRequest>();

        public InteractHintController(IUiBlockingWindowsService uiBlockingWindowsService)
        {
            _uiBlockingWindowsService = uiBlockingWindowsService;
        }

        public void InitializeUI(VisualElement root)
        {
            _root = root;
            _container = root.Q<VisualElement>("interact-hint");
            _progressContainer = root.Q<VisualElement>("interact-hint-progress");
            _labelPrimary = root.Q<Label>("interact-hint-text");
            _labelSecondary = root.Q<Label>("interact-hint-text-2");
            // If any element is missing, the method returns before the progress element is
            // created, and ApplyIfNeeded then returns early on every call, so the hint never
            // appears.
            if (_container == null || _progressContainer == null || _labelPrimary == null || _labelSecondary == null)
            {
                Debug.LogError("[InteractHintController] Interact hint elements not found in UXML!");
                return;
            }

            _progressElement = new RadialProgressElement();
            _progressElement.style.width = Length.Percent(100f);
            _progressElement.style.height = Length.Percent(100f);
            _progressContainer.Add(_progressElement);
            // The ring starts hidden and is only shown for a displayed request whose progress is
            // zero or more.
            _progressContainer.style.display = DisplayStyle.None;

            // Sets _appliedVisible to false so the visibility comparison in ApplyIfNeeded starts
            // from a known state. Requests posted before this call are shown on the next Tick.
            ApplyVisibility(false);
        }

        public void SetHint(string text)
        {
            // Backward-compatible single-line hint.
            SetHint(text, string.Empty, DefaultPriority, DefaultSource);
        }

        public void SetHint(string primary, string secondary, int priority, object source)
        {
            if (source == null)
                source = DefaultSource;

            // A null or empty primary line falls back to a fixed default text. The secondary line
            // may stay empty, which hides its label.
            string resolvedPrimary = string.IsNullOrEmpty(primary) ? "Press E" : primary;

            // Progress -1 marks a plain hint, so if this source earlier posted a progress hint,
            // the ring is hidden whenever this request is the one displayed.
            _requests[source] = new HintRequest(resolvedPrimary, secondary, priority, -1f);
            ApplyIfNeeded();
        }

        public void SetHintWithProgress(string primary, string secondary, float progress01, int priority, object source)
        {
            if (source == null)
                source = DefaultSource;

            string resolvedPrimary = string.IsNullOrEmpty(primary) ? "Press E" : primary;
            // progress01 is stored as given: a negative value hides the ring, and the ring element
            // clamps values above 1 to a full circle.
            _requests[source] = new HintRequest(resolvedPrimary, secondary, priority, progress01);
            ApplyIfNeeded();
        }

        public void Clear()
        {
            // Backward-compatible clear.
            Clear(DefaultSource);
        }

        public void Clear(object source)
        {
            if (source == null)
                source = DefaultSource;

            // Removing a source that has no request changes nothing, so no refresh is done.
            if (_requests.Remove(source))
                ApplyIfNeeded();
        }

        public void Tick()
        {
            if (_root == null || _container == null)
                return;

            // Keep hint UI in sync with blocking windows.
            ApplyIfNeeded();
        }

        private void ApplyIfNeeded()
        {
            if (_container == null || _progressContainer == null || _progressElement == null || _labelPrimary == null || _labelSecondary == null)
                return;

            // Example: with two requests posted and a blocking window open, shouldShow is false.
            // The container is hidden, but both requests are kept for when the window closes.
            bool shouldShow = _requests.Count > 0 && !_uiBlockingWindowsService.IsAnyBlockingWindowOpen();

            if (shouldShow)
            {
                if (TryGetBestRequest(out HintRequest req))
                {
                    // Ordinary string comparison; the label is only assigned when its text differs
                    // from the cached value.
                    if (_appliedPrimary != req.Primary)
                    {
                        _labelPrimary.text = req.Primary;
                        _appliedPrimary = req.Primary;
                    }

                    if (_appliedSecondary != req.Secondary)
                    {
                        _labelSecondary.text = req.Secondary;
                        _appliedSecondary = req.Secondary;
                        // Secondary is never null (the struct maps null to empty) while the cache
                        // starts null, so the first displayed request always sets this label's
                        // display state.
                        _labelSecondary.style.display = string.IsNullOrEmpty(req.Secondary) ? DisplayStyle.None : DisplayStyle.Flex;
                    }

                    if (req.Progress01 >= 0f)
                    {
                        if (_progressContainer.style.display != DisplayStyle.Flex)
                            _progressContainer.style.display = DisplayStyle.Flex;
                        // Mathf.Approximately skips writes for tiny float differences. Once the
                        // ring has been hidden, _appliedProgress is -1, so the next value is
                        // written again.
                        if (!Mathf.Approximately(_appliedProgress, req.Progress01))
                        {
                            _progressElement.Progress01 = req.Progress01;
                            _appliedProgress = req.Progress01;
                        }
                    }
                    else
                    {
                        if (_progressContainer.style.display != DisplayStyle.None)
                            _progressContainer.style.display = DisplayStyle.None;
                        _appliedProgress = -1f;
                    }
                }
            }
            else
            {
                if (_progressContainer.style.display != DisplayStyle.None)
                    _progressContainer.style.display = DisplayStyle.None;
                _appliedProgress = -1f;
            }

            // Container visibility is applied last, after labels and ring are updated, and only
            // when it changed.
            if (_appliedVisible != shouldShow)
                ApplyVisibility(shouldShow);
        }

        private void ApplyVisibility(bool shouldShow)
        {
            _appliedVisible = shouldShow;
            _container.style.display = shouldShow ? DisplayStyle.Flex : DisplayStyle.None;
        }

        private bool TryGetBestRequest(out HintRequest request)
        {
            request = default;

            bool found = false;
            int bestPriority = 0;
            foreach (var kvp in _requests)
            {
                // The first entry seeds the best; later entries replace it only with a strictly
                // higher priority. Example: priorities 50, 80, 80 keep whichever 80 the dictionary
                // enumerates first.
                if (!found || kvp.Value.Priority > bestPriority)
                {
                    found = true;
                    bestPriority = kvp.Value.Priority;
                    request = kvp.Value;
                }
            }

            return found;
        }

        private readonly struct HintRequest
        {
            public readonly string Primary;
            public readonly string Secondary;
            public readonly int Priority;
            public readonly float Progress01;

            public HintRequest(string primary, string secondary, int priority, float progress01)
            {
                Primary = primary;
                // Null becomes empty so the equality and IsNullOrEmpty checks in ApplyIfNeeded see
                // a single value for "no second line".
                Secondary = secondary ?? string.Empty;
                Priority = priority;
                Progress01 = progress01;
            }
        }
    }
}
