/*
 * Read-only timing settings for order stations, backed by the "OrderStationTimingsData" config
 * asset. Every getter calls Initialize before reading the static Data. It then passes the value
 * through or converts seconds to milliseconds.
 */
using Db.Utils;
using Zenject;

namespace Db.OrderStation.Impls
{
    public class OrderStationTimingsBase : ARemoteBase<OrderStationTimingsVo>, IOrderStationTimingsBase
    {
        protected override string AssetName => "OrderStationTimingsData";

        protected override string GetRemoteJson() => string.Empty;

        public int AcceptOrderTimeoutMs
        {
            get
            {
                Initialize();
                // Multiplied in int arithmetic, so 60 seconds becomes 60000 ms.
                return Data.acceptOrderTimeoutSeconds * 1000;
            }
        }

        public int DeliverDishTimeoutMs
        {
            get
            {
                Initialize();
                return Data.deliverDishTimeoutSeconds * 1000;
            }
        }

        public float MinSpawnIntervalSeconds
        {
            get
            {
                Initialize();
                // Returned in seconds as stored, unlike the timeout and duration getters.
                return Data.minSpawnIntervalSeconds;
            }
        }

        public int MinRandomCoefficient
        {
            get
            {
                Initialize();
                return Data.minRandomCoefficient;
            }
        }

        public int MaxRandomCoefficient
        {
            get
            {
                Initialize();
                return Data.maxRandomCoefficient;
            }
        }

        public long EatingDurationMs
        {
            get
            {
                Initialize();
                // The 1000L literal makes the product a long, so 60 seconds becomes 60000L without
                // an int multiplication first.
                return Data.eatingDurationSeconds * 1000L;
            }
        }

        public long CleaningDurationMs
        {
            get
            {
                Initialize();
                return Data.cleaningDurationSeconds * 1000L;
            }
        }
    }
}
