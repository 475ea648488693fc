/*
 * Immutable message naming an inventory and a currency, with an optional preferred slot index that
 * is null when no slot is given.
 */
using Game.Core.Uids;

namespace Game.Inventory.Signals
{
    public sealed class AutoSelectPickedResourceSignal
    {
        public Uid InventoryId { get; }
        public Uid CurrencyId { get; }
        public int? PreferredSlotIndex { get; }

        public AutoSelectPickedResourceSignal(Uid inventoryId, Uid currencyId, int? preferredSlotIndex = null)
        {
            InventoryId = inventoryId;
            CurrencyId = currencyId;
            PreferredSlotIndex = preferredSlotIndex;
        }
    }
}
