// Stand-in for UnityEngine.AddressableAssets (com.unity.addressables): an address is a project path,
// loaded at once with the same asset loader as Resources.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        private static readonly Dictionary<string, int> s_refCounts = new Dictionary<string, int>();

        public static AsyncOperationHandle<T> LoadAssetAsync<T>(object key)
        {
            string address = key?.ToString();
            var asset = AssetLoader.LoadAtPath(address, typeof(T)) is T t ? t : default;
            if (asset != null)
            {
                s_refCounts[address] = s_refCounts.GetValueOrDefault(address) + 1;
            }
            // A missing asset yields a handle with a default Result and OperationException set;
            // unlike Unity's handle, this one has no Status or IsDone to check.
            return new AsyncOperationHandle<T>(address, asset, asset != null ? null : new Exception($"No {typeof(T).Name} at '{address}'"));
        }

        public static void Release<T>(AsyncOperationHandle<T> handle) => Release(handle.Address);

        private static void Release(string address)
        {
            if (address == null || !s_refCounts.TryGetValue(address, out int count))
            {
                return;
            }
            if (count > 1)
            {
                s_refCounts[address] = count - 1;
                return;
            }
            s_refCounts.Remove(address);
            AssetLoader.Forget(address);
        }
    }
}

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    // Already complete when returned (loading is synchronous here).
    public struct AsyncOperationHandle<TObject>
    {
        internal readonly string Address;

        internal AsyncOperationHandle(string address, TObject result, Exception error)
        {
            Address = address;
            Result = result;
            OperationException = error;
        }

        public TObject Result { get; }

        public Exception OperationException { get; }

        public TObject WaitForCompletion() => Result;
    }
}
