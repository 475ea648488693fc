/*
 * ScriptableObject listing teleport entries, created from the Databases menu. TryGetTeleportData
 * finds an entry by its station id.
 */
using UnityEngine;

namespace Db.Teleport
{
    [CreateAssetMenu(menuName = "Databases/Interactables/TeleportData", fileName = "TeleportData")]
    public class TeleportData : ScriptableObject
    {
        public TeleportVo[] data;

        /// <summary>
        /// Returns false with a null result for a null or whitespace id, or for an empty list.
        /// Otherwise it returns the first entry whose stationId matches ignoring case, so "Gate"
        /// finds "gate". Null entries and empty ids are skipped.
        /// </summary>
        public bool TryGetTeleportData(string teleportId, out TeleportVo teleport)
        {
            teleport = null;
            if (string.IsNullOrWhiteSpace(teleportId))
            {
                return false;
            }

            if (data == null || data.Length == 0)
            {
                return false;
            }

            for (var i = 0; i < data.Length; i++)
            {
                var candidate = data[i];
                if (candidate != null &&
                    !string.IsNullOrEmpty(candidate.stationId) &&
                    string.Equals(candidate.stationId, teleportId, System.StringComparison.OrdinalIgnoreCase))
                {
                    teleport = candidate;
                    return true;
                }
            }

            return false;
        }
    }
}
