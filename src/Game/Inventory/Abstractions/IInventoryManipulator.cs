/*
 * Rearranges the cells of an inventory found by Uid, addressing cells by index; each bool reports
 * success.
 */
using Game.Core.Uids;

namespace Game.Inventory.Abstractions
{
    public interface IInventoryManipulator
    {
        bool MoveItem(Uid inventoryId, int fromIndex, int toIndex);
        bool MergeItems(Uid inventoryId, int fromIndex, int toIndex);
        bool SwapItems(Uid inventoryId, int fromIndex, int toIndex);
        bool RemoveItem(Uid inventoryId, int index);
    }
}
