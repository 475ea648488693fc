/*
 * Keeps a saved list of teleported objects in the game data and replays it once after startup.
 * Remember adds or updates one entry per target, and Flush writes the data through the provider.
 * The first Tick after Initialize re-issues every saved teleport through TeleportService with
 * persistence turned off, so the replay does not write entries back. Entries are matched by target
 * kind plus Uid or persistent scene id, and a Player entry matches regardless of ids.
 */
using System.Collections.Generic;
using Core.SaveSystem;
using Core.SaveSystem.Impls;
using Game.Teleport.Signals;

namespace Game.Teleport
{
    public class TeleportPersistenceService : Zenject.IInitializable, Zenject.ITickable
    {
        private readonly GameDataProvider _provider;
        private readonly TeleportService _teleportService;

        /// <summary>
        /// Guards the one-shot restore. Initialize resets it and the first Tick sets it.
        /// </summary>
        private bool _restored;

        public TeleportPersistenceService(GameDataProvider provider, TeleportService teleportService)
        {
            _provider = provider;
            _teleportService = teleportService;
        }

        public void Initialize()
        {
            _restored = false;
        }

        public void Tick()
        {
            if (_restored)
            {
                return;
            }

            // Set before restoring, so the restore runs once even if some of its teleports return
            // false. Those are not retried until the next restore.
            _restored = true;
            RestoreSavedTeleports();
        }

        public void Remember(TeleportRequestSignal signal)
        {
            if (!signal.PersistAfterTeleport)
            {
                return;
            }

            GameData data = _provider.Data;
            // The list may be null in loaded data, so it is created on first use.
            data.teleportedObjects ??= new List<TeleportedObjectSaveData>();

            TeleportedObjectSaveData existing = FindExisting(signal, data.teleportedObjects);
            // An existing entry for the same target only gets its destination replaced. Repeated
            // teleports of one object therefore keep a single record that holds the latest
            // destination.
            if (existing != null)
            {
                existing.destination = signal.Destination;
                return;
            }

            data.teleportedObjects.Add(new TeleportedObjectSaveData
            {
                targetKind = signal.TargetKind,
                targetUid = signal.TargetUid,
                persistentSceneId = signal.PersistentSceneId,
                destination = signal.Destination
            });
        }

        /// <summary>
        /// Remember only changes in-memory data; nothing reaches storage until Save is called here.
        /// </summary>
        public void Flush()
        {
            _provider.Save();
        }

        private void RestoreSavedTeleports()
        {
            GameData data = _provider.Data;
            if (data.teleportedObjects == null || data.teleportedObjects.Count == 0)
            {
                return;
            }

            for (int i = 0; i < data.teleportedObjects.Count; i++)
            {
                TeleportedObjectSaveData saved = data.teleportedObjects[i];
                TeleportRequestSignal request = new TeleportRequestSignal(
                    saved.targetKind,
                    saved.targetUid,
                    saved.persistentSceneId,
                    saved.destination,
                    false);

                // The result is ignored. An entry whose target or destination cannot be found
                // stays in the list and is tried again on the next restore.
                _teleportService.TryTeleport(request);
            }
        }

        /// <summary>
        /// Returns the first entry of the same kind that matches. The Uid kind compares targetUid,
        /// and the PersistentSceneId kind compares the strings ordinally. The Player kind matches
        /// the first Player entry without comparing any ids.
        /// </summary>
        private static TeleportedObjectSaveData FindExisting(TeleportRequestSignal signal, List<TeleportedObjectSaveData> list)
        {
            for (int i = 0; i < list.Count; i++)
            {
                TeleportedObjectSaveData data = list[i];
                if (data.targetKind != signal.TargetKind)
                {
                    continue;
                }

                if (signal.TargetKind == TeleportTargetKind.Uid && data.targetUid == signal.TargetUid)
                {
                    return data;
                }

                if (signal.TargetKind == TeleportTargetKind.Player)
                {
                    return data;
                }

                if (signal.TargetKind == TeleportTargetKind.PersistentSceneId &&
                    string.Equals(data.persistentSceneId, signal.PersistentSceneId))
                {
                    return data;
                }
            }

            return null;
        }
    }
}
