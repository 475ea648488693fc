/*
 * Tracks the item picked up from an inventory slot. SetHeldItem supplies all three nullable values
 * at once, and HeldItemChanged announces updates.
 */
using System;
using Game.Core.Uids;
using Game.Currency;

namespace Game.PlayerHeldItem
{
    public interface IPlayerHeldItemService
    {
        CurrencyAmount? HeldItem { get; }

        int? HeldSlotIndex { get; }

        Uid? OwnerInventoryUid { get; }

        bool HasHeldItem { get; }

        event Action HeldItemChanged;

        void SetHeldItem(CurrencyAmount currency, int slotIndex, Uid ownerInventoryUid);

        void ClearHeldItem();
    }
}
