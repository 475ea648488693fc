/*
 * Keeps one inventory slot's currency amount and, separately, the list of child entries for a
 * container item held in it.
 */
using System.Collections.Generic;
using Game.Core.Uids;
using Game.Currency;
using Game.Inventory;

namespace Game.Inventory.Domain
{
    public sealed class InventoryCell : IInventoryCell
    {
        private readonly List<ContainerChildEntry> _containerChildren;

        public InventoryCell(int index, CurrencyAmount currency)
        {
            Index = index;
            Currency = currency;
            _containerChildren = new List<ContainerChildEntry>();
        }

        public int Index { get; }

        public CurrencyAmount Currency { get; private set; }

        /// <summary>
        /// A cell with an id but value 0 also counts as empty, so callers treat it as free space.
        /// </summary>
        public bool IsEmpty => Currency.Uid == Uid.Empty || Currency.Value == 0;

        public void SetCurrency(CurrencyAmount newCurrency)
        {
            Currency = newCurrency;
        }

        public void Clear()
        {
            // Only the currency is reset; container children stay until SetContainerChildren
            // replaces them.
            Currency = default;
        }

        /// <summary>Начинка контейнера: список (childCurrencyId, count). Пустой список — empty.</summary>
        public IReadOnlyList<ContainerChildEntry> ContainerChildren => _containerChildren;

        /// <summary>Сумма count по всем детям контейнера.</summary>
        public int GetContainerFillTotal()
        {
            var sum = 0;
            foreach (var child in _containerChildren)
            {
                sum += child.count;
            }
            return sum;
        }

        public void SetContainerChildren(IEnumerable<ContainerChildEntry> children)
        {
            // The old entries are cleared before the argument is read, so passing this cell's own
            // ContainerChildren would leave it empty. A null argument just clears.
            _containerChildren.Clear();
            if (children == null)
            {
                return;
            }

            foreach (var c in children)
            {
                _containerChildren.Add(c);
            }
        }
    }
}
