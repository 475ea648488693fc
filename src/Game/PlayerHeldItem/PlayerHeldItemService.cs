/*
 * Holds the one item currently picked up from an inventory slot, along with its slot index and
 * owning inventory Uid. Every set or clear raises HeldItemChanged, so listeners can re-read the
 * three properties.
 */
using System;
using Game.Core.Uids;
using Game.Currency;

namespace Game.PlayerHeldItem
{
    public sealed class PlayerHeldItemService : IPlayerHeldItemService
    {
        private CurrencyAmount? _heldItem;
        private int? _heldSlotIndex;
        private Uid? _ownerInventoryUid;

        public event Action HeldItemChanged;

        public CurrencyAmount? HeldItem => _heldItem;
        public int? HeldSlotIndex => _heldSlotIndex;
        public Uid? OwnerInventoryUid => _ownerInventoryUid;
        /// <summary>
        /// A held value whose Uid is Uid.Empty counts as no item, even when HeldItem is non-null.
        /// </summary>
        public bool HasHeldItem => _heldItem.HasValue && _heldItem.Value.Uid != Uid.Empty;

        public void SetHeldItem(CurrencyAmount currency, int slotIndex, Uid ownerInventoryUid)
        {
            _heldItem = currency;
            _heldSlotIndex = slotIndex;
            _ownerInventoryUid = ownerInventoryUid;
            HeldItemChanged?.Invoke();
        }

        public void ClearHeldItem()
        {
            _heldItem = null;
            _heldSlotIndex = null;
            _ownerInventoryUid = null;
            HeldItemChanged?.Invoke();
        }
    }
}
