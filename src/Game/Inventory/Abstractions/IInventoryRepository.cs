/*
 * Holds every inventory by its id and maps owner Uids to inventory ids, so a lookup by owner goes
 * through OwnerToInventoryId and then Get. Initialized and Changed are settable delegate
 * properties.
 */
using System;
using System.Collections.Generic;
using Game.Core.Uids;
using Game.Inventory.Domain;

namespace Game.Inventory.Abstractions
{
    public interface IInventoryRepository
    {
        IReadOnlyDictionary<Uid, Domain.Inventory> Inventories { get; }
        IReadOnlyDictionary<Uid, Uid> OwnerToInventoryId { get; }
        void Save();
        Action Initialized { get; set; }
        Action<Uid> Changed { get; set; }

        Domain.Inventory Get(Uid id);
    }
}
