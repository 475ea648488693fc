/*
 * Returns the gatherable record for a Uid; no bulk access is offered.
 */
using Game.Core.Uids;

namespace Db.Gatherable
{
    public interface IGatherableBase
    {
        GatherableVo GetGatherable(Uid id);
    }
}
