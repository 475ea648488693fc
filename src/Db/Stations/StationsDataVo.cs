/*
 * Serializable station records: a root array where each station has an id, a type and a level.
 */
using System;
using Game.Core.Uids;

namespace Db.Stations
{
    [Serializable]
    public class StationsDataVo
    {
        public StationVo[] stations;
    }

    [Serializable]
    public class StationVo
    {
        public Uid id;
        public EStationType type;
        public int level;
    }
}
