/*
 * Queries dish entries by id, station or dish currency and calls Initialize before each read. When
 * data loads, every dish is preloaded into DishAssets, keyed by its dishCurrencyId rather than its
 * id, together with its required resource.
 */
namespace Db.DishMenu.Impls;

using Db.Assets;
using Db.Utils;
using Game.Core.Uids;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(menuName = "Databases/DishMenuBase", fileName = "DishMenuBase")]
public class DishMenuBase : ARemoteBase<DishMenuDataVo>, IDishMenuBase
{
    protected override string AssetName => "DishMenuData";

    protected override string GetRemoteJson() => string.Empty;

    public DishVo GetDish(Uid id)
    {
        Initialize();
        return Data.dishes.FirstOrDefault(c => c.id == id);
    }

    public DishVo[] GetDishesByStation(Uid stationId)
    {
        Initialize();
        // Allocates a new array on each call, while GetAllDishes returns the stored array itself.
        return Data.dishes.Where(c => c.stationId == stationId).ToArray();
    }

    public DishVo[] GetAllDishes()
    {
        Initialize();
        return Data.dishes;
    }

    public DishVo GetDishByCurrencyId(Uid dishCurrencyId)
    {
        Initialize();
        return Data.dishes.FirstOrDefault(c => c.dishCurrencyId == dishCurrencyId);
    }

    protected override void OnDataLoaded()
    {
        foreach (DishVo dishVo in Data.dishes)
        {
            // The returned asset is unused; the call runs for its caching effect, and
            // DishAssets.Get must be given the dishCurrencyId to find it.
            DishData dishResource = DishAssets.Preload(dishVo.dishCurrencyId, dishVo.name, dishVo);
        }
    }

}
