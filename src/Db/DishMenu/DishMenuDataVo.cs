/*
 * Serializable dish menu config: each dish ties an id and a dish currency to a station, cook time,
 * required resource, ingredients and a reward.
 */
namespace Db.DishMenu;

using System;
using Game.Core.Uids;
using Game.Currency;

[Serializable]
public class DishMenuDataVo
{
    public DishVo[] dishes;
}

[Serializable]
public class DishVo
{
    public Uid id;
    public Uid dishCurrencyId;
    public string name;
    public Uid stationId;
    public int cookTime;
    public Uid resNeedToTake;

    public float reward;

    public int maxDishCooking;

    public Uid rewardCurrencyId;

    public CurrencyAmount[] ingredients;
}
