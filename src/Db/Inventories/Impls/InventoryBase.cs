/*
 * Looks up inventory records from the "InventoryData" config asset. Each query calls Initialize
 * first so the shared Data is loaded. GetInventory returns the first record for an owner, or null
 * when none matches.
 */
using System.Linq;
using Db.Assets;
using Db.Utils;
using Game.Core.Uids;

namespace Db.Inventories.Impls
{
    public class InventoryBase : ARemoteBase<InventoriesDataVo>, IInventoryBase
    {
        protected override string AssetName => "InventoryData";

        public InventoryVo GetInventory(Uid ownerId)
        {
            Initialize();
            return Data.inventories.FirstOrDefault(c => c.ownerId == ownerId);
        }
        
        public InventoryVo[] GetAll()
        {
            Initialize();
            return Data.inventories;
        }

        protected override string GetRemoteJson()
        {
            return string.Empty;
        }
    }
}
