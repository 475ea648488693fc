/*
 * Loads ScriptableObject configs as .asset files under Assets/Addressables/Configs through the
 * shared addressable loader.
 */
namespace Db.Assets;

using UnityEngine;

public class RemoteConfigAssets : AddressableBase<RemoteConfigAssets, ScriptableObject>
{
    protected override string AssetPath => "Assets/Addressables/Configs/";
    protected override string AssetExtension => ".asset";
}
