using UnityEngine;
using Db.Teleport;

namespace Game.Interactables.Teleport
{
    /// <summary>
    /// Компонент точки назначения телепортации.
    /// Ставится на объект-маркер на карте и идентифицируется локализованным ID.
    /// </summary>
    public class TeleportPoint : MonoBehaviour
    {
        [SerializeField]
        private ETeleportLocationId pointId;

        public ETeleportLocationId PointId => pointId;

        /// <summary>
        /// Registration follows the enabled state, so disabled markers are not offered as
        /// destinations.
        /// </summary>
        private void OnEnable()
        {
            TeleportPointsRegistry.Register(pointId, transform);
        }

        private void OnDisable()
        {
            // Must receive the same pointId as in OnEnable; changing pointId while enabled would
            // leave the old entry registered.
            TeleportPointsRegistry.Unregister(pointId, transform);
        }
    }
}
