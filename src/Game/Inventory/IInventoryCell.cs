using System.Collections.Generic;
using Game.Currency;

namespace Game.Inventory
{
    public interface IInventoryCell
    {
        /// <summary>
        /// Position of this cell, in the same index space that GetCellOrNull and the move, merge
        /// and swap methods take.
        /// </summary>
        int Index { get; }
        CurrencyAmount Currency { get; }
        bool IsEmpty { get; }

        /// <summary>Для ящиков с вложенными ячейками; иначе null.</summary>
        IReadOnlyList<ContainerChildEntry> ContainerChildren { get; }

        /// <summary>Сумма стаков в ящике, 0 если вложений нет.</summary>
        int GetContainerFillTotal();

        /// <summary>Задать вложение ящика (дубликат идентификаторов не добавляется).</summary>
        void SetContainerChildren(IEnumerable<ContainerChildEntry> children);

        void Clear();
    }
}
