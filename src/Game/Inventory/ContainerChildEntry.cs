using Game.Core.Uids;

namespace Game.Inventory
{
    /// <summary>
    /// Начинка контейнера: count дочерних предметов одного вида.
    /// </summary>
    public struct ContainerChildEntry
    {
        /// <summary>
        /// Count is the number of units held, not the currency amount; CurrencyStacker converts
        /// with currencyPerAdd.
        /// </summary>
        public Uid childCurrencyId;
        public int count;

        public ContainerChildEntry(Uid childCurrencyId, int count)
        {
            this.childCurrencyId = childCurrencyId;
            this.count = count;
        }
    }
}
