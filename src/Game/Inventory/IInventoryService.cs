using Game.Core.Uids;
using Game.Inventory.Domain;

namespace Game.Inventory
{
    /// <summary>
    /// Looks up inventories and edits their cells by index. RemoveItem takes an owner Uid, while
    /// the other edits take an inventory id.
    /// </summary>
    public interface IInventoryService
    {
        bool TryGetInventory(Uid id, out Domain.Inventory inventory);
        
        bool MoveItem(Uid invId, int fromIndex, int toIndex);
        bool MergeItems(Uid inventoryId, int fromIndex, int toIndex);
        bool SwapItems(Uid inventoryId, int fromIndex, int toIndex);
        bool RemoveItem(Uid ownerUid, int fromIndex);
    }
}
