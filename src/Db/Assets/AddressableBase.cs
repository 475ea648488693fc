/*
 * Loads Unity assets of type TAsset through one shared instance per subclass, each instance with
 * its own AddressableManager. The static Get and GetAsync hand the id to that instance, which
 * builds a path from AssetPath, the id and AssetExtension, in that order. It asks the manager for
 * a handle, then either loads the asset at once or returns the handle unloaded. Clear disposes
 * what the manager holds. Failures are logged and come back as null or a stub handle instead of an
 * exception.
 */
namespace Db.Assets;

using AddressableAssets;
using System;
using System.Runtime.CompilerServices;
using UnityEngine;
using Utils;

public abstract class AddressableBase<TBase, TAsset> where TBase : AddressableBase<TBase, TAsset>, new() where TAsset : UnityEngine.Object
{
    private static readonly Type BaseType = typeof(TBase);
    private static readonly Type AssetType = typeof(TAsset);
    /// <summary>
    /// Static fields exist once per closed generic type, so each TBase has its own instance and
    /// therefore its own manager.
    /// </summary>
    private static readonly TBase Instance = new TBase();

    private readonly AddressableManager _addressableManager = new();

    protected abstract string AssetPath { get; }

    protected abstract string AssetExtension { get; }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static TAsset Get(string id)
    {
        return Instance.GetInternal(id);;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public static AssetHandle<TAsset> GetAsync(string id)
    {
        return Instance.GetAsyncInternal(id);;
    }

    public static void Clear()
    {
        Instance._addressableManager.DisposeAll();
    }

    private TAsset GetInternal(string id)
    {
        try
        {
            var assetPath = StringUtils.Concat(AssetPath, id, AssetExtension);
            AssetHandle<TAsset> loadedHandle = _addressableManager.GetAsset<TAsset>(assetPath);
            // Synchronous path: the handle is loaded before returning, so the caller receives the
            // asset itself.
            return loadedHandle.LoadImmediate();
        }
        catch (Exception _)
        {
            // Any exception from building the path, looking it up or loading lands here; the
            // caller gets only a log line and a null result, since TAsset is a reference type.
            Debug.LogError($"[{BaseType.Name}] No {AssetType.Name} with id '{id}'");
        }

        return default;
    }
    
    private AssetHandle<TAsset> GetAsyncInternal(string id)
    {
        try
        {
            var assetPath = StringUtils.Concat(AssetPath, id, AssetExtension);
            AssetHandle<TAsset> loadedHandle = _addressableManager.GetAsset<TAsset>(assetPath);
            return loadedHandle;
        }
        catch (Exception _)
        {
            Debug.LogError($"[{BaseType.Name}] No {AssetType.Name} with id '{id}'");
        }

        // On failure the shared Stub handle is returned instead of throwing.
        return AssetHandle<TAsset>.Stub;
    }
}
