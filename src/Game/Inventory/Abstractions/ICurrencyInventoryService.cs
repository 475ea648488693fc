/*
 * Adds or removes currency for an owner. Processed is a plain delegate property, so assigning with
 * = replaces any earlier handler.
 */
using System;
using Game.Core.Uids;
using Game.Currency;

namespace Game.Inventory.Abstractions
{
    public interface ICurrencyInventoryService
    {
        Action<Uid> Processed { get; set; }

        bool AddCurrency(Uid ownerUid, CurrencyAmount amount);
        bool RemoveCurrency(Uid ownerUid, CurrencyAmount amount);
    }
}
