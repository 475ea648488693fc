using System;
using System.Collections.Generic;
using Object = UnityEngine.Object;

namespace AddressableAssets
{
    /// <summary>
    /// Keeps one handle per address and asset type, so repeated lookups share the loaded asset.
    /// </summary>
    public class AddressableManager
    {
        private readonly Dictionary<(string, Type), IDisposable> _handles = new();

        public AssetHandle<T> GetAsset<T>(string address) where T : Object
        {
            var key = (address, typeof(T));
            if (_handles.TryGetValue(key, out var cached))
            {
                return (AssetHandle<T>)cached;
            }

            var handle = new AssetHandle<T>(address);
            _handles[key] = handle;
            return handle;
        }

        /// <summary>
        /// Releases every loaded asset; the handles given out before are dropped.
        /// </summary>
        public void DisposeAll()
        {
            foreach (var handle in _handles.Values)
            {
                handle.Dispose();
            }
            _handles.Clear();
        }
    }
}
