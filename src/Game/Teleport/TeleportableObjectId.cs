using UnityEngine;

namespace Game.Teleport
{
    // #note: Stable persistent identity is now enforced by PlaceableView.PersistentId for teleportable placeables.
    public sealed class TeleportableObjectId : MonoBehaviour
    {
        /// <summary>
        /// Matched against TeleportRequestSignal.PersistentSceneId after placeables have been
        /// checked.
        /// </summary>
        [SerializeField] private string persistentSceneId;

        public string PersistentSceneId => persistentSceneId;
    }
}
