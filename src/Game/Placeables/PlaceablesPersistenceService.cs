/*
 * Keeps the save data in GameDataProvider in step with placeables. Objects placed at runtime are
 * stored by instance id with currency, position and yaw, and scene objects the player removed are
 * stored by persistent id. On initialization it rebuilds an instance-id-to-currency lookup, spawns
 * every saved placed object, then hides the scene objects listed as removed. Each change that
 * alters a save list calls Save at once.
 */
using System.Collections.Generic;
using Core.IdMapping;
using Core.SaveSystem;
using Core.SaveSystem.Impls;
using Game.Core.Uids;
using UnityEngine;
using Zenject;

namespace Game.Placeables
{
    public sealed class PlaceablesPersistenceService : IInitializable
    {
        private readonly GameDataProvider _provider;
        private readonly PlaceablesDatabase _database;
        private readonly DiContainer _container;
        private readonly Dictionary<string, Uid> _currencyByInstanceId = new();

        public PlaceablesPersistenceService(
            GameDataProvider provider,
            PlaceablesDatabase database,
            DiContainer container)
        {
            _provider = provider;
            _database = database;
            _container = container;
        }

        /// <summary>
        /// The order matters: the lookup is filled from save data before anything spawns, and
        /// restored instances exist before scene removals run. Removals match only views with a
        /// persistent id, so spawned objects without one are left alone.
        /// </summary>
        public void Initialize()
        {
            BuildRuntimeLookup();
            RestorePlacedObjects();
            ApplySceneRemovals();
        }

        public bool TryGetPlacedCurrency(string instanceId, out Uid currencyId)
        {
            if (string.IsNullOrEmpty(instanceId))
            {
                currencyId = Uid.Empty;
                return false;
            }

            return _currencyByInstanceId.TryGetValue(instanceId, out currencyId);
        }

        /// <summary>
        /// Updates the entry with the same instance id or appends a new one, creating the list if
        /// it is absent, then updates the lookup and saves. Calling it twice with the same id keeps
        /// a single entry.
        /// </summary>
        public void RegisterPlaced(string instanceId, Uid currencyId, Vector3 position, float yawDeg)
        {
            if (string.IsNullOrEmpty(instanceId))
            {
                return;
            }

            GameData data = _provider.Data;
            data.placedObjects ??= new List<PlacedObjectSaveData>();

            PlacedObjectSaveData existing = data.placedObjects.Find(it => it.instanceId == instanceId);
            if (existing != null)
            {
                existing.currencyId = currencyId;
                existing.position = position;
                existing.yawDeg = yawDeg;
            }
            else
            {
                data.placedObjects.Add(new PlacedObjectSaveData
                {
                    instanceId = instanceId,
                    currencyId = currencyId,
                    position = position,
                    yawDeg = yawDeg
                });
            }

            _currencyByInstanceId[instanceId] = currencyId;
            _provider.Save();
        }

        public void RemovePlaced(string instanceId)
        {
            if (string.IsNullOrEmpty(instanceId))
            {
                return;
            }

            // The lookup entry goes first, so the id is forgotten even when the save has no list;
            // Save runs only if at least one entry was removed.
            _currencyByInstanceId.Remove(instanceId);

            GameData data = _provider.Data;
            if (data.placedObjects == null)
            {
                return;
            }

            int removed = data.placedObjects.RemoveAll(it => it.instanceId == instanceId);
            if (removed > 0)
            {
                _provider.Save();
            }
        }

        private void BuildRuntimeLookup()
        {
            _currencyByInstanceId.Clear();
            GameData data = _provider.Data;
            if (data.placedObjects == null)
            {
                return;
            }

            // Entries without an instance id stay in the save data but are left out of the lookup;
            // when an id repeats, the last entry's currency wins.
            for (int i = 0; i < data.placedObjects.Count; i++)
            {
                PlacedObjectSaveData entry = data.placedObjects[i];
                if (!string.IsNullOrEmpty(entry.instanceId))
                {
                    _currencyByInstanceId[entry.instanceId] = entry.currencyId;
                }
            }
        }

        /// <summary>
        /// Adds the id only once; an id already listed causes no change and no save.
        /// </summary>
        public void MarkSceneRemoved(string persistentId)
        {
            if (string.IsNullOrEmpty(persistentId))
            {
                return;
            }

            GameData data = _provider.Data;
            data.removedScenePlaceables ??= new List<string>();
            if (!data.removedScenePlaceables.Contains(persistentId))
            {
                data.removedScenePlaceables.Add(persistentId);
                _provider.Save();
            }
        }

        private void RestorePlacedObjects()
        {
            if (_database == null)
            {
                return;
            }

            GameData data = _provider.Data;
            if (data.placedObjects == null)
            {
                return;
            }

            for (int i = 0; i < data.placedObjects.Count; i++)
            {
                PlacedObjectSaveData entry = data.placedObjects[i];
                // Saved entries whose currency has no prefab in the database are skipped but stay
                // in the save.
                if (!_database.TryGetPrefab(entry.currencyId, out GameObject prefab))
                {
                    continue;
                }

                Quaternion rotation = Quaternion.Euler(0f, entry.yawDeg, 0f);
                // Spawned through the container with no parent at the saved position and yaw, then
                // given back its saved instance id, matching the key used in the lookup and in the
                // save list.
                GameObject instance = _container.InstantiatePrefab(prefab, entry.position, rotation, null);
                PlaceableView view = instance.GetComponentInChildren<PlaceableView>();
                if (view != null)
                {
                    view.SetRuntimeInstanceId(entry.instanceId);
                }
            }
        }

        private void ApplySceneRemovals()
        {
            GameData data = _provider.Data;
            if (data.removedScenePlaceables == null || data.removedScenePlaceables.Count == 0)
            {
                return;
            }

            // A set avoids scanning the list for each view; passing true to FindObjectsOfType also
            // returns inactive views.
            var removed = new HashSet<string>(data.removedScenePlaceables);
            PlaceableView[] views = Object.FindObjectsOfType<PlaceableView>(true);
            for (int i = 0; i < views.Length; i++)
            {
                PlaceableView view = views[i];
                if (!view.IsScenePlaced || !removed.Contains(view.PersistentId))
                {
                    continue;
                }

                // GetComponentInParent checks the view's own object and then its ancestors, so the
                // nearest interactable root is hidden as a whole; objects are deactivated, not
                // destroyed.
                Game.Interactables.Impls.ABaseInteractable interactable = view.GetComponentInParent<Game.Interactables.Impls.ABaseInteractable>();
                if (interactable != null)
                {
                    interactable.gameObject.SetActive(false);
                }
                else
                {
                    view.gameObject.SetActive(false);
                }
            }
        }
    }
}
