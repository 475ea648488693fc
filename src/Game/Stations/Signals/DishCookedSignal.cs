/*
 * Immutable signal payload for cooked dishes: which dish, how many, and which station produced
 * them.
 */
using Game.Core.Uids;

namespace Game.Stations.Signals
{
    public readonly struct DishCookedSignal
    {
        public Uid DishId { get; }
        public int Count { get; }
        public Uid StationId { get; }

        public DishCookedSignal(Uid dishId, int count, Uid stationId)
        {
            DishId = dishId;
            Count = count;
            StationId = stationId;
        }
    }
}
