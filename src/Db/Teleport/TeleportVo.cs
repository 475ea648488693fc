/*
 * Serializable teleport entry: a station id and its target location ids.
 */
using System;

namespace Db.Teleport
{
    [Serializable]
    public class TeleportVo
    {
        public string stationId;
        public ETeleportLocationId[] targetPointIds;
    }
}
