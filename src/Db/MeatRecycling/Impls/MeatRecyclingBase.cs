/*
 * Holds the level table for the meat recycling station, read from the "MeatRecyclingData" config
 * asset. Both queries call Initialize first so the static Data is loaded. GetLevelData returns the
 * first entry whose stationLevel matches, or null. GetAllLevels returns the stored array itself.
 */
using System.Linq;
using Db.Assets;
using Db.Utils;
using Game.Core.Uids;
using UnityEngine;

namespace Db.MeatRecycling.Impls
{
    [CreateAssetMenu(menuName = "Databases/MeatRecyclingBase", fileName = "MeatRecyclingBase")]
    public class MeatRecyclingBase : ARemoteBase<MeatRecyclingDataVo>, IMeatRecyclingBase
    {
        protected override string AssetName => "MeatRecyclingData";

        protected override string GetRemoteJson()
        {
            return string.Empty;
        }

        public StationLevelVo GetLevelData(int stationLevel)
        {
            Initialize();
            return Data.meatRecyclingLevels.FirstOrDefault(l => l.stationLevel == stationLevel);
        }
        
        public StationLevelVo[] GetAllLevels()
        {
            Initialize();
            return Data.meatRecyclingLevels;
        }
    }
}
