/*
 * Immutable message that describes a teleport: the kind of target, the identifiers used to find
 * it, the destination point id, and whether the move should be saved. TeleportTargetResolver reads
 * TargetUid only for the Uid kind and PersistentSceneId only for the PersistentSceneId kind.
 */
using Db.Teleport;
using Game.Core.Uids;

namespace Game.Teleport.Signals
{
    /// <summary>
    /// Signal for requesting a teleport operation.
    /// </summary>
    public class TeleportRequestSignal
    {
        public TeleportTargetKind TargetKind { get; }
        public Uid TargetUid { get; }
        public string PersistentSceneId { get; }
        public ETeleportLocationId Destination { get; }
        public bool PersistAfterTeleport { get; }

        /// <summary>
        /// persistAfterTeleport defaults to true. Restored teleports pass false, so replaying a
        /// save does not record it again.
        /// </summary>
        public TeleportRequestSignal(
            TeleportTargetKind targetKind,
            Uid targetUid,
            string persistentSceneId,
            ETeleportLocationId destination,
            bool persistAfterTeleport = true)
        {
            TargetKind = targetKind;
            TargetUid = targetUid;
            PersistentSceneId = persistentSceneId;
            Destination = destination;
            PersistAfterTeleport = persistAfterTeleport;
        }
    }
}
