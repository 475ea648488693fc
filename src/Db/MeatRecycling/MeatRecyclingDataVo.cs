/*
 * Serializable shape of the meat recycling table: per station level, a capacity and a list of
 * entries, each with a currency id, an amount and a weight.
 */
using System;
using Game.Core.Uids;

namespace Db.MeatRecycling
{
    [Serializable]
    public class MeatRecyclingDataVo
    {
        public StationLevelVo[] meatRecyclingLevels;
    }

    [Serializable]
    public class StationLevelVo
    {
        public int stationLevel;
        public HumanIngredientVo[] humanIngredients;
        public int capacity;
    }

    [Serializable]
    public class HumanIngredientVo
    {
        public Uid currencyId;
        public int currencyAmount;
        public int weight;
    }
}
