/*
 * Maps currency ids, stored as strings in serialized entries, to the real prefab and the preview
 * prefab of each placeable. Both dictionaries are built lazily on the first lookup and discarded
 * in OnEnable, so edits to the entries take effect only after the asset is enabled again. String
 * lookups convert through UidMappingService and then follow the Uid path.
 */
using System;
using System.Collections.Generic;
using Core.IdMapping;
using Game.Core.Uids;
using UnityEngine;

namespace Game.Placeables
{
    [CreateAssetMenu(menuName = "Game/Placeables/Database", fileName = "PlaceablesDatabase")]
    public sealed class PlaceablesDatabase : ScriptableObject
    {
        [SerializeField] private List<Entry> entries = new();

        private Dictionary<Uid, GameObject> _prefabsByCurrency;
        private Dictionary<Uid, GameObject> _previewPrefabsByCurrency;

        private void OnEnable()
        {
            // A ScriptableObject keeps field values between enables; nulling the caches makes
            // EnsureCache rebuild them from the current entries.
            _prefabsByCurrency = null;
            _previewPrefabsByCurrency = null;
        }

        public bool TryGetPrefab(Uid currencyId, out GameObject prefab)
        {
            EnsureCache();
            return _prefabsByCurrency.TryGetValue(currencyId, out prefab);
        }

        public bool TryGetPreviewPrefab(Uid currencyId, out GameObject prefab)
        {
            EnsureCache();
            return _previewPrefabsByCurrency.TryGetValue(currencyId, out prefab);
        }

        public bool TryGetPrefab(string currencyId, out GameObject prefab)
        {
            // A null or empty string returns false without calling the mapping service.
            if (string.IsNullOrEmpty(currencyId))
            {
                prefab = null;
                return false;
            }

            Uid uid = UidMappingService.GetOrCreateUid(currencyId);
            return TryGetPrefab(uid, out prefab);
        }

        public bool TryGetPreviewPrefab(string currencyId, out GameObject prefab)
        {
            if (string.IsNullOrEmpty(currencyId))
            {
                prefab = null;
                return false;
            }

            Uid uid = UidMappingService.GetOrCreateUid(currencyId);
            return TryGetPreviewPrefab(uid, out prefab);
        }

        private void EnsureCache()
        {
            if (_prefabsByCurrency != null)
            {
                return;
            }

            // Entries with no id, no prefab, or an id that maps to Uid.Empty are skipped, and when
            // two entries share an id the later one wins. A missing preview prefab falls back to
            // the real prefab, so both dictionaries hold the same keys and TryGetPreviewPrefab
            // succeeds whenever TryGetPrefab does.
            _prefabsByCurrency = new Dictionary<Uid, GameObject>(entries.Count);
            _previewPrefabsByCurrency = new Dictionary<Uid, GameObject>(entries.Count);
            for (int i = 0; i < entries.Count; i++)
            {
                Entry entry = entries[i];
                if (string.IsNullOrEmpty(entry.currencyId) || entry.prefab == null)
                {
                    continue;
                }

                Uid currencyUid = UidMappingService.GetOrCreateUid(entry.currencyId);
                if (currencyUid == Uid.Empty)
                {
                    continue;
                }

                _prefabsByCurrency[currencyUid] = entry.prefab;
                _previewPrefabsByCurrency[currencyUid] = entry.previewPrefab != null
                    ? entry.previewPrefab
                    : entry.prefab;
            }
        }

        [Serializable]
        public struct Entry
        {
            public string currencyId;
            public GameObject prefab;
            public GameObject previewPrefab;
        }
    }
}
