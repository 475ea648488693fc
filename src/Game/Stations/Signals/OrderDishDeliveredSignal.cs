/*
 * Immutable signal payload naming the dish currency delivered and the order station it reached.
 */
using Game.Core.Uids;

namespace Game.Stations.Signals
{
    public readonly struct OrderDishDeliveredSignal
    {
        public Uid DishCurrencyId { get; }
        public Uid StationId { get; }

        public OrderDishDeliveredSignal(Uid dishCurrencyId, Uid stationId)
        {
            DishCurrencyId = dishCurrencyId;
            StationId = stationId;
        }
    }
}
