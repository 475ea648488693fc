/*
 * Looks up stations from the "StationsData" config asset, calling Initialize first so the static
 * Data is loaded. GetStation returns the first station with the id, or null. GetStationsByType
 * builds a new array, which is empty when no station has that type.
 */
using System.Linq;
using Db.Assets;
using Db.Utils;
using Game.Core.Uids;
using UnityEngine;

namespace Db.Stations.Impls
{
    [CreateAssetMenu(menuName = "Databases/StationsBase", fileName = "StationsBase")]
    public class StationsBase : ARemoteBase<StationsDataVo>, IStationsBase
    {
        protected override string AssetName => "StationsData";

        protected override string GetRemoteJson()
        {
            return string.Empty;
        }

        public StationVo GetStation(Uid id)
        {
            Initialize();
            return Data.stations.FirstOrDefault(s => s.id == id);
        }

        public StationVo[] GetStationsByType(EStationType type)
        {
            Initialize();
            return Data.stations.Where(s => s.type == type).ToArray();
        }
    }
}
