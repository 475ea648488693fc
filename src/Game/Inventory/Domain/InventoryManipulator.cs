/*
 * Moves, merges, swaps and clears cells of one inventory. Each method looks the inventory up in
 * the repository and changes the InventoryCell objects in place before saving. An unknown
 * inventory or an out-of-range index makes it return false without saving. Only a cell's Currency
 * is moved, merged or swapped; container children stay in the cell they were in.
 */
using System.Linq;
using Game.Core.Uids;
using Game.Inventory.Abstractions;
using Db.Currencies;
using Game.Currency;

namespace Game.Inventory.Domain
{
    public sealed class InventoryManipulator : IInventoryManipulator
    {
        private readonly IInventoryRepository _repo;
        private readonly ICurrenciesBase _currenciesBase;

        public InventoryManipulator(IInventoryRepository repo, ICurrenciesBase currenciesBase)
        {
            _repo = repo;
            _currenciesBase = currenciesBase;
        }

        public bool MoveItem(Uid inventoryId, int fromIndex, int toIndex)
        {
            var inventory = _repo.Get(inventoryId);
            if (inventory == null)
            {
                return false;
            }

            // Every cell must be an InventoryCell for this cast, and the list holds the live
            // cells.
            var cells = inventory.Cells.Cast<InventoryCell>().ToList();

            if (fromIndex < 0 || fromIndex >= cells.Count || toIndex < 0 || toIndex >= cells.Count)
            {
                return false;
            }

            var fromCell = cells[fromIndex];
            var toCell = cells[toIndex];

            // Moving only goes from an occupied cell into an empty one. Occupied targets are left
            // to MergeItems or SwapItems.
            if (fromCell.IsEmpty || !toCell.IsEmpty)
            {
                return false;
            }

            toCell.SetCurrency(fromCell.Currency);
            fromCell.Clear();
            _repo.Save();
            return true;
        }

        public bool MergeItems(Uid inventoryId, int fromIndex, int toIndex)
        {
            var inventory = _repo.Get(inventoryId);
            if (inventory == null)
            {
                return false;
            }

            var cells = inventory.Cells.Cast<InventoryCell>().ToList();

            if (fromIndex < 0 || fromIndex >= cells.Count || toIndex < 0 || toIndex >= cells.Count)
            {
                return false;
            }

            var fromCell = cells[fromIndex]; // взяли предмет в руку
            var toCell = cells[toIndex];     // положили на предмет

            // Merging a cell with itself is refused, because the code would write the total into
            // the cell and then clear it.
            if (fromIndex == toIndex || fromCell.IsEmpty || toCell.IsEmpty || fromCell.Currency.Uid != toCell.Currency.Uid)
            {
                return false;
            }

            var totalValue = fromCell.Currency.Value + toCell.Currency.Value;
            var maxStackSize = 0L;
            // An unknown currency keeps maxStackSize at 0, which merges without a cap.
            if (_currenciesBase.TryGetCurrency(fromCell.Currency.Uid, out var currencyVo))
            {
                maxStackSize = currencyVo.maxStackSize;
            }

            // Example with a cap of 50: dropping 25 on 40 gives 65, so the target gets 50 and 15
            // stays in the source.
            if (maxStackSize > 0 && totalValue > maxStackSize)
            {
                toCell.SetCurrency(new CurrencyAmount(toCell.Currency.Uid, maxStackSize));
                fromCell.SetCurrency(new CurrencyAmount(fromCell.Currency.Uid, totalValue - maxStackSize));
            }
            else
            {
                toCell.SetCurrency(new CurrencyAmount(toCell.Currency.Uid, totalValue));
                fromCell.Clear();
            }

            _repo.Save();
            return true;
        }

        public bool SwapItems(Uid inventoryId, int fromIndex, int toIndex)
        {
            var inventory = _repo.Get(inventoryId);
            if (inventory == null)
            {
                return false;
            }

            var cells = inventory.Cells.Cast<InventoryCell>().ToList();

            if (fromIndex < 0 || fromIndex >= cells.Count || toIndex < 0 || toIndex >= cells.Count)
            {
                return false;
            }

            var fromCell = cells[fromIndex]; // взяли предмет в руку
            var toCell = cells[toIndex];     // положили на предмет

            // Both cells must be occupied. Swapping a cell with itself passes this check and only
            // saves.
            if (fromCell.IsEmpty || toCell.IsEmpty)
            {
                return false;
            }

            var temp = fromCell.Currency;

            fromCell.SetCurrency(toCell.Currency);
            toCell.SetCurrency(temp);
            _repo.Save();
            return true;
        }

        public bool RemoveItem(Uid inventoryId, int index)
        {
            var inventory = _repo.Get(inventoryId);
            if (inventory == null)
            {
                return false;
            }

            var cells = inventory.Cells.Cast<InventoryCell>().ToList();
            if (index < 0 || index >= cells.Count)
            {
                return false;
            }

            var toCell = cells[index];

            // Clearing a cell that is already empty still saves and returns true.
            toCell.Clear();
            _repo.Save();
            return true;
        }
    }
}
