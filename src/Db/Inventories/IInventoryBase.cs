/*
 * Inventory records keyed by their owner's Uid, returned singly or all together.
 */
using Game.Core.Uids;

namespace Db.Inventories
{
    public interface IInventoryBase
    {
        InventoryVo GetInventory(Uid ownerId);
        InventoryVo[] GetAll();
    }
}
