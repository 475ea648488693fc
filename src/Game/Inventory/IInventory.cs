/*
 * An owner's inventory as an indexed list of cells; GetCellOrNull signals a missing index with
 * null.
 */
using System.Collections.Generic;
using Game.Core.Uids;

namespace Game.Inventory
{
    public interface IInventory
    {
        Uid Owner { get; }
        List<IInventoryCell> Cells { get; }
        
        IInventoryCell GetCellOrNull(int index);
    }
}
