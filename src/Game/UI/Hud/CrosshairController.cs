/*
 * Shows or hides a UI Toolkit element depending on whether the blocking-windows service reports
 * any open blocking window. A view hands over the root through InitializeUI, which applies the
 * state at once through Refresh. After that, Tick polls the service and writes the style only when
 * the wanted state differs from the cached _isVisible. Before InitializeUI, both Tick and Refresh
 * return without doing anything.
 */
using Game.Services;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Hud
{
    /// <summary>
    /// Controls crosshair visibility based on whether blocking windows are open.
    /// </summary>
    public sealed class CrosshairController : ITickable
    {
        private readonly IUiBlockingWindowsService _uiBlockingWindowsService;

        private VisualElement _root;
        /// <summary>
        /// Starts true, so a Tick that finds no blocking window writes nothing. InitializeUI's
        /// Refresh writes the style unconditionally first, so the cache matches the element.
        /// </summary>
        private bool _isVisible = true;

        public CrosshairController(IUiBlockingWindowsService uiBlockingWindowsService)
        {
            _uiBlockingWindowsService = uiBlockingWindowsService;
        }

        public void InitializeUI(VisualElement root)
        {
            _root = root;
            Refresh();
        }

        public void Tick()
        {
            if (_root == null)
                return;

            // If any blocking window is open -> hide crosshair.
            bool shouldShow = !_uiBlockingWindowsService.IsAnyBlockingWindowOpen();
            if (shouldShow == _isVisible)
                return;

            ApplyVisibility(shouldShow);
        }

        public void Refresh()
        {
            if (_root == null)
                return;

            ApplyVisibility(!_uiBlockingWindowsService.IsAnyBlockingWindowOpen());
        }

        private void ApplyVisibility(bool shouldShow)
        {
            _isVisible = shouldShow;
            _root.style.display = shouldShow ? DisplayStyle.Flex : DisplayStyle.None;
        }
    }
}
