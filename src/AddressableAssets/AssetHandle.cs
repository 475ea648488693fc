using System;
using UnityEngine.AddressableAssets;
using Object = UnityEngine.Object;

namespace AddressableAssets
{
    /// <summary>
    /// One asset address; the asset is loaded on the first LoadImmediate and kept until Dispose
    /// releases it.
    /// </summary>
    public sealed class AssetHandle<T> : IDisposable where T : Object
    {
        /// <summary>
        /// Stands for a failed lookup: it has no address and always gives default.
        /// </summary>
        public static readonly AssetHandle<T> Stub = new(null);

        private readonly string _address;
        private T _asset;
        private bool _isLoaded;
        private Action _release;

        public AssetHandle(string address)
        {
            _address = address;
        }

        /// <summary>
        /// Blocks until the asset is loaded; throws when nothing of type T is at the address.
        /// </summary>
        public T LoadImmediate()
        {
            if (_isLoaded || _address == null)
            {
                return _asset;
            }

            var handle = Addressables.LoadAssetAsync<T>(_address);
            handle.WaitForCompletion();
            _release = () => Addressables.Release(handle);
            _asset = handle.Result;
            if (_asset == null)
            {
                Dispose();
                throw new InvalidOperationException($"No {typeof(T).Name} at '{_address}'");
            }

            _isLoaded = true;
            return _asset;
        }

        public void Dispose()
        {
            _release?.Invoke();
            _release = null;
            _asset = null;
            _isLoaded = false;
        }
    }
}
