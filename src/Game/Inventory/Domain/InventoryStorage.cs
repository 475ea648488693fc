/*
 * Keeps all inventories in memory keyed by id, restores them from the game data provider's save
 * data and writes them back. Initialize must run before Get. It loads saved inventories and
 * rebuilds the owner-to-inventory map from the inventory definitions. Only when nothing was loaded
 * does it create empty inventories from those definitions. Save rewrites every inventory and every
 * cell, then raises Changed once per inventory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.SaveSystem;
using Game.Core.Uids;
using Game.Currency;
using Game.Inventory.Abstractions;
using Db.Inventories;
using Zenject;

namespace Game.Inventory.Domain
{
    public sealed class InventoryStorage : IInventoryRepository, IInitializable
    {
        private readonly Dictionary<Uid, Inventory> _inventories = new();
        /// <summary>
        /// Filled only from the definitions, so Get by owner finds only owners listed there. For a
        /// duplicated owner, the last definition wins.
        /// </summary>
        private readonly Dictionary<Uid, Uid> _ownerToInventoryId = new();

        private readonly IInventoryBase _inventoryBase;
        private readonly IGameDataProvider _gameDataProvider;


        public InventoryStorage(IInventoryBase inventoryBase, IGameDataProvider gameDataProvider)
        {
            _inventoryBase = inventoryBase;
            _gameDataProvider = gameDataProvider;
        }

        public IReadOnlyDictionary<Uid, Inventory> Inventories => _inventories;
        public IReadOnlyDictionary<Uid, Uid> OwnerToInventoryId => _ownerToInventoryId;

        public Action Initialized { get; set; }
        public Action<Uid> Changed { get; set; }

        public void Initialize()
        {
            Load();

            _ownerToInventoryId.Clear();
            var invVos = _inventoryBase.GetAll();
            foreach (var invVo in invVos)
            {
                _ownerToInventoryId[invVo.ownerId] = invVo.id;
            }
            // If any inventory was loaded, creation is skipped for every definition, so a
            // definition with no saved inventory gets none.
            if (_inventories.Any())
            {
                Initialized?.Invoke();
                return;
            }
            foreach (var invVo in invVos)
            {
                var id = invVo.id;
                var owner = invVo.ownerId;

                List<IInventoryCell> cells = new List<IInventoryCell>();
                // Example: cellsAmount 3 gives cells with Index 0, 1 and 2, each holding a default
                // CurrencyAmount.
                for (var i = 0; i < invVo.cellsAmount; i++)
                {
                    cells.Add(new InventoryCell(i, new CurrencyAmount()));
                }

                _inventories[id] = new Inventory(
                    id,
                    owner,
                    cells
                );
            }

            Initialized?.Invoke();
        }

        public Inventory Get(Uid id)
        {
            // The id is tried as an inventory id first and only then as an owner uid, so an
            // inventory id wins when the two collide.
            if (Inventories.TryGetValue(id, out var inventory))
            {
                return inventory;
            }

            if (OwnerToInventoryId.TryGetValue(id, out var inventoryId))
            {
                return Inventories.GetValueOrDefault(inventoryId);
            }

            return null;
        }

        private void Load()
        {
            var inventoriesData = _gameDataProvider.Data.inventories;
            if (inventoriesData == null || inventoriesData.Count == 0)
            {
                return;
            }

            foreach (var invData in inventoriesData)
            {
                var cells = new List<IInventoryCell>();
                foreach (var cellData in invData.cells)
                {
                    // Cell indices come from the saved data, not from the position in the list.
                    var cell = new InventoryCell(cellData.index, new CurrencyAmount(cellData.currencyId, cellData.currencyValue));
                    if (cellData.containerChildren != null && cellData.containerChildren.Count > 0)
                    {
                        var list = new System.Collections.Generic.List<ContainerChildEntry>(cellData.containerChildren.Count);
                        for (var i = 0; i < cellData.containerChildren.Count; i++)
                        {
                            var c = cellData.containerChildren[i];
                            list.Add(new ContainerChildEntry(c.childCurrencyId, c.count));
                        }
                        cell.SetContainerChildren(list);
                    }
                    cells.Add(cell);
                }

                var inventory = new Inventory(
                    invData.id,
                    invData.owner,
                    cells
                );

                // A repeated id in the save replaces the inventory read before it.
                _inventories[invData.id] = inventory;
            }
        }

        public void Save()
        {
            var inventoriesData = _inventories.Values.Select(inv => new InventoryData
            {
                id = inv.Id,
                owner = inv.Owner,
                cells = new List<InventoryCellData>()
            }).ToList();

            // inventoriesData[i] pairs with ElementAt(i) because both walk the same unchanged
            // dictionary in the same order. Each ElementAt walks from the start, so the loop's
            // cost grows with the square of the inventory count.
            for (var i = 0; i < _inventories.Count; i++)
            {
                var inv = _inventories.ElementAt(i).Value;
                for (var j = 0; j < inv.Cells.Count; j++)
                {
                    var cell = inv.Cells[j];
                    var cellData = new InventoryCellData
                    {
                        index = cell.Index,
                        currencyId = cell.Currency.Uid,
                        currencyValue = cell.Currency.Value,
                        containerChildren = new List<ContainerChildData>()
                    };
                    var children = cell.ContainerChildren;
                    if (children != null && children.Count > 0)
                    {
                        for (var k = 0; k < children.Count; k++)
                        {
                            var ch = children[k];
                            cellData.containerChildren.Add(new ContainerChildData
                            {
                                childCurrencyId = ch.childCurrencyId,
                                count = ch.count
                            });
                        }
                    }
                    inventoriesData[i].cells.Add(cellData);
                }
            }

            // The new list replaces the provider's inventories as a whole before the provider
            // saves.
            _gameDataProvider.Data.inventories = inventoriesData;
            _gameDataProvider.Save();
            // Changed fires for every inventory, not only the one whose cells changed.
            foreach (var inventory in _inventories.Values)
            {
                Changed?.Invoke(inventory.Id);
            }
        }
    }
}
