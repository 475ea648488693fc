using System.Collections.Generic;
using UnityEngine;

namespace Game.Placeables
{
    /// <summary>
    /// Кеширует текущую PlaceableZone, над/в которой оказался объект (курсор/призрак).
    /// </summary>
    public sealed class PlaceableZoneTracker : MonoBehaviour
    {
        /// <summary>
        /// Zones the object is currently overlapping; a zone with several colliders is entered on
        /// each, so overlapping colliders are counted per zone.
        /// </summary>
        private readonly Dictionary<PlaceableZone, int> _zones = new();
        private PlaceableZone _lastZone;

        /// <summary>
        /// Prefers the most recently entered zone while still overlapped; otherwise any remaining
        /// zone in unspecified order, or null.
        /// </summary>
        public PlaceableZone CurrentZone
        {
            get
            {
                if (_lastZone != null && _zones.ContainsKey(_lastZone))
                {
                    return _lastZone;
                }

                foreach (var z in _zones.Keys)
                {
                    return z;
                }

                return null;
            }
        }

        /// <summary>
        /// Zones are found through parents, so a trigger collider on any child of a PlaceableZone
        /// counts.
        /// </summary>
        private void OnTriggerEnter(Collider other)
        {
            var zone = other.GetComponentInParent<PlaceableZone>();
            if (zone == null)
            {
                return;
            }

            _zones.TryGetValue(zone, out var count);
            _zones[zone] = count + 1;
            _lastZone = zone;
        }

        private void OnTriggerExit(Collider other)
        {
            var zone = other.GetComponentInParent<PlaceableZone>();
            if (zone == null)
            {
                return;
            }

            _zones.TryGetValue(zone, out var count);
            if (count > 1)
            {
                _zones[zone] = count - 1;
                return;
            }

            _zones.Remove(zone);
            if (_lastZone == zone)
            {
                _lastZone = null;
            }
        }
    }
}
