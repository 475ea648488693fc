/*
 * Caches CurrencyData assets from Resources under Content/Currencies, keyed by Uid. Preload loads
 * an asset by currency name and registers it under the given id. Get serves from the cache and
 * otherwise loads by the id's string form, storing any hit.
 */
namespace Db.Assets;

using System.Collections.Generic;
using UnityEngine;
using Game.Core.Uids;
using Db.Currencies.Impls;

public class CurrencyAssets
{
    private const string ASSETS_PATH = "Content/Currencies/";

    private static readonly Dictionary<Uid, CurrencyData> DataById = new();
    
    public static CurrencyData Preload(Uid id, string currencyName)
    {
        var currencyData = Resources.Load<CurrencyData>(ASSETS_PATH + currencyName);

        // Unity object truthiness treats a missing asset as false.
        if (!currencyData)
        {
            Debug.LogWarning($"[CurrencyAssets] No CurrencyData with name '{currencyName}'");
            return null;
        }
        // Add throws on an id that is already present, so each id may be preloaded at most once,
        // whereas Get overwrites through the indexer.
        DataById.Add(id, currencyData);
        return currencyData;
    }

    public static CurrencyData Get(Uid id)
    {
        if (DataById.TryGetValue(id, out CurrencyData currencyData))
        {
            return currencyData;
        }

        currencyData = Resources.Load<CurrencyData>(ASSETS_PATH + id);

        if (!currencyData)
        {
            Debug.LogWarning($"[{nameof(CurrencyAssets)}] No {nameof(CurrencyData)} with id '{id}'");
            return null;
        }
        DataById[id] = currencyData;
        
        return currencyData;
    }
}
