/*
 * Caches DishData assets from Resources under Content/Dishes, keyed by Uid. Preload loads a dish
 * by name and attaches its config entry on first registration. It then preloads the dish's
 * required resource, which is also a DishData asset, under the resource's own id. LoadedResources
 * records which resource ids were attempted, so each one is tried only once. Get reads the cache
 * and otherwise falls back to loading by the id's string form.
 */
namespace Db.Assets;

using System.Collections.Generic;
using UnityEngine;
using Game.Core.Uids;
using Db.DishMenu.Impls;
using Core.IdMapping;
using Db.DishMenu;

public class DishAssets
{
    private const string ASSETS_PATH = "Content/Dishes/";
    private static readonly Dictionary<Uid, DishData> DataById = new();
    /// <summary>
    /// Holds resource ids whose preload has already been attempted, not only those that succeeded.
    /// </summary>
    private static readonly HashSet<Uid> LoadedResources = new();
    
    public static DishData Preload(Uid id, string dishName, DishVo dishVo)
    {
        if (dishVo == null)
        {
            Debug.LogError($"[{nameof(DishAssets)}] {nameof(Preload)} got null {nameof(DishVo)} for id '{id}'");
            return null;
        }
        
        var dishData = Resources.Load<DishData>(ASSETS_PATH + dishName);

        if (!dishData)
        {
            Debug.LogWarning($"[DishAssets] No DishData with name '{dishName}'");
            return null;
        }
        
        // Only the first registration of an id receives the vo; a duplicate gets a warning but
        // still runs the resource preload and returns the freshly loaded asset.
        if (DataById.TryAdd(id, dishData))
        {
            dishData.vo = dishVo;
        }
        else
        {
            Debug.LogWarning($"[{nameof(DishAssets)}] Dish with id '{id}' already loaded");
        }
        
        PreloadResource(dishVo.resNeedToTake, dishName, id);

        return dishData;
    }

    private static void PreloadResource(Uid resourceId, string dishName, Uid dishCurrencyId)
    {
        var resourceCustomId = UidMappingService.GetCustomId(resourceId);
        // The mapping lookup has already run, but an empty resource id ends the preload before
        // that result is used.
        if (resourceId == Uid.Empty)
            return;

        if (string.IsNullOrEmpty(resourceCustomId))
        {
            Debug.LogWarning($"[{nameof(DishAssets)}] No custom id for resNeedToTake '{resourceId}' (dish '{dishName}', dishCurrencyId '{dishCurrencyId}'). " +
                             $"Skip resource preload.");
            return;
        }

        if (LoadedResources.Contains(resourceId))
            return;

        // The id is recorded before the name check and the load, so a failure below is not retried
        // and IsResourceLoaded still reports true for it.
        LoadedResources.Add(resourceId);

        // Replace drops every "C_" in the string, not only the prefix: "C_Tomato" becomes
        // "Tomato", and "C_A_C_B" becomes "A_B".
        var resourceName = resourceCustomId.StartsWith("C_") ? resourceCustomId.Replace("C_", "") : resourceCustomId;
        if (string.IsNullOrWhiteSpace(resourceName))
        {
            Debug.LogWarning($"[{nameof(DishAssets)}] Invalid resource name from custom id '{resourceCustomId}' (resNeedToTake '{resourceId}').");
            return;
        }

        // The resource is loaded as DishData from the same dish folder and is keyed by its
        // resource id.
        var resourceData = Resources.Load<DishData>(ASSETS_PATH + resourceName);
        if (resourceData)
        {
            if (!DataById.TryAdd(resourceId, resourceData))
            {
                Debug.LogWarning($"[{nameof(DishAssets)}] Resource with id '{resourceId}' already loaded");
            }
        }
        else
        {
            Debug.LogWarning($"[{nameof(DishAssets)}] No {nameof(DishData)} resource with id '{resourceId}'");
        }
    }

    public static DishData Get(Uid id)
    {
        if (DataById.TryGetValue(id, out DishData dishData))
        {
            return dishData;
        }

        // Fallback for ids never preloaded: the Uid's string form is used as the file name.
        dishData = Resources.Load<DishData>(ASSETS_PATH + id);

        if (!dishData)
        {
            Debug.LogError($"[{nameof(DishAssets)}] No {nameof(DishData)} with id '{id}'");
            return null;
        }
        DataById[id] = dishData;
        
        return dishData;
    }

    public static bool IsResourceLoaded(Uid resourceId)
    {
        return LoadedResources.Contains(resourceId);
    }
}
