/*
 * Keeps the ids of open UI windows in a set, so opening the same window twice still counts it
 * once.
 */
using System.Collections.Generic;

namespace Game.UI
{
    public sealed class UiWindowStateService : IUiWindowStateService
    {
        private readonly HashSet<UiWindowId> _open = new();

        public void SetOpen(UiWindowId id, bool open)
        {
            if (open) _open.Add(id);
            else _open.Remove(id);
        }

        public bool IsOpen(UiWindowId id) => _open.Contains(id);

        /// <summary>
        /// Returns true at the first open id other than self; with nothing open, or only self open,
        /// it returns false.
        /// </summary>
        public bool IsAnyOtherOpen(UiWindowId self)
        {
            foreach (var w in _open)
            {
                if (w != self) return true;
            }

            return false;
        }
    }
}
