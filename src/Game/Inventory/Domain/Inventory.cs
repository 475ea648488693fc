/*
 * Holds an inventory's id, owner uid and the cell list it was given, keeping that list itself
 * rather than a copy. GetCellOrNull returns null for any index outside the list.
 */
using System.Collections.Generic;
using Game.Core.Uids;
using Game.Inventory;

namespace Game.Inventory.Domain
{
    public class Inventory : IInventory
    {
        public Inventory(Uid id, Uid owner, List<IInventoryCell> cells)
        {
            Id = id;
            Owner = owner;
            Cells = cells;
        }

        public Uid Id { get; }
        public Uid Owner { get; }
        public List<IInventoryCell> Cells { get; }

        public IInventoryCell GetCellOrNull(int index)
        {
            return index < 0 || index >= Cells.Count ? null : Cells[index];
        }
    }
}
