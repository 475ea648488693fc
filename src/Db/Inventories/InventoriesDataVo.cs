/*
 * Serializable records for inventory config: a root array of inventories, each with an id, an
 * owner and a cell count.
 */
using System;
using Game.Core.Uids;

namespace Db.Inventories
{
    [Serializable]
    public class InventoriesDataVo
    {
        public InventoryVo[] inventories;
    }

    [Serializable]
    public class InventoryVo
    {
        public Uid id;
        public Uid ownerId;
        public int cellsAmount;
    }
}
