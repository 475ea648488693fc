/*
 * Looks up gatherable entries by id after Initialize and returns the first match. The ! operator
 * only silences nullability warnings, so a miss still returns null.
 */
using Db.Utils;
using System.Linq;
using Game.Core.Uids;

namespace Db.Gatherable.Impls
{
    public class GatherableBase : ARemoteBase<GatherableDataVo>, IGatherableBase
    {
        protected override string AssetName => "GatherableData";

        public GatherableVo GetGatherable(Uid id)
        {
            Initialize();
            return Data.gatherables.FirstOrDefault(c => c.id == id)!;
        }

        protected override string GetRemoteJson() => string.Empty;
    }
}
