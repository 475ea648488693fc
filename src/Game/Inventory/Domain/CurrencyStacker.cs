/*
 * Adds or removes a quantity of one currency across an owner's inventory cells and reports whether
 * all of it was applied. Process spends one running remainder in three passes: first the matching
 * child slot of one container cell, then the cells already holding the currency, then, for adds
 * only, empty cells. Cells are changed in place, so a partial result stays applied. Processed then
 * fires with the inventory id, and the repository is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Inventory.Abstractions;
using Game.Core.Uids;
using Game.Currency;
using Db.Containers;
using Db.Currencies;
using Game.Inventory;
using UnityEngine;

namespace Game.Inventory.Domain
{
    public sealed class CurrencyStacker : ICurrencyInventoryService
    {
        private readonly ICurrenciesBase _currenciesBase;
        private readonly IContainersBase _containersBase;
        private readonly IInventoryRepository _repo;

        public CurrencyStacker(ICurrenciesBase currenciesBase, IInventoryRepository repo,
            IContainersBase containersBase)
        {
            _currenciesBase = currenciesBase;
            _repo = repo;
            _containersBase = containersBase;
        }

        public Action<Uid> Processed { get; set; }

        public bool AddCurrency(Uid ownerUid, CurrencyAmount amount) => Process(ownerUid, amount, true);
        public bool RemoveCurrency(Uid ownerUid, CurrencyAmount amount) => Process(ownerUid, amount, false);

        /// <summary>
        /// Returns false with nothing changed when the inventory or the currency definition is
        /// missing. A currency of type None returns true with no save and no Processed event.
        /// </summary>
        private bool Process(Uid ownerUid, CurrencyAmount amount, bool isAdd)
        {
            var inventory = _repo.Get(ownerUid);

            if (inventory == null)
            {
                return false;
            }

            if (!_currenciesBase.TryGetCurrency(amount.Uid, out var currencyVo))
            {
                return false;
            }

            if (currencyVo.type == ECurrencyType.None)
            {
                return true; // Игнорируем пустые валюты
            }

            // The cast requires every cell to be an InventoryCell. The copied list still holds the
            // same cell objects, so changes below land in the inventory.
            var cells = inventory.Cells.Cast<InventoryCell>().ToList();
            var maxStackSize = currencyVo.maxStackSize;
            var remainingCapacity = amount.Value;

            // Сначала заполняем ячейки-контейнеры, в которых лежит этот ресурс
            var containerVo = _containersBase.GetAll().FirstOrDefault(c =>
                c.childCurrencies != null &&
                c.childCurrencies.Any(cc => cc.childCurrencyId == amount.Uid));

            if (containerVo?.childCurrencies != null)
            {
                var containerCell = cells.FirstOrDefault(c =>
                    !c.IsEmpty && c.Currency.Uid == containerVo.currencyId);
                if (containerCell != null)
                {
                    var child =
                        containerVo.childCurrencies.First(cc => cc.childCurrencyId == amount.Uid);
                    // The container step works in whole units of currencyPerAdd. With 25 requested
                    // and currencyPerAdd 10, at most 2 child units move and 5 is left for the
                    // stacks. Only the first container definition listing this currency is used,
                    // and only the first cell holding that container.
                    var maxPerContainer = (int)(remainingCapacity / child.currencyPerAdd);
                    if (maxPerContainer > 0)
                    {
                        var children = containerCell.ContainerChildren != null
                            ? new System.Collections.Generic.List<ContainerChildEntry>(containerCell.ContainerChildren)
                            : new System.Collections.Generic.List<ContainerChildEntry>();
                        var idx = -1;
                        for (int i = 0; i < children.Count; i++)
                        {
                            if (children[i].childCurrencyId == amount.Uid)
                            {
                                idx = i;
                                break;
                            }
                        }

                        var currentCount = idx >= 0 ? children[idx].count : 0;
                        if (isAdd)
                        {
                            // Filling stops at the child's capacity: capacity 5 with 4 already
                            // inside gives toFill 1, which spends 10 of the 25.
                            var toFill = Math.Min(child.capacity - currentCount, maxPerContainer);
                            if (toFill > 0)
                            {
                                var newCount = currentCount + toFill;
                                var entry = new ContainerChildEntry(amount.Uid, newCount);
                                if (idx >= 0)
                                {
                                    children[idx] = entry;
                                }
                                else
                                {
                                    children.Add(entry);
                                }

                                containerCell.SetContainerChildren(children);
                                remainingCapacity -= toFill * child.currencyPerAdd;
                            }
                        }
                        else
                        {
                            // Removal takes at most what the container holds. With no entry for
                            // this currency, currentCount is 0 and nothing changes. An entry
                            // drained to 0 stays in the list with count 0.
                            var toRemove = Math.Min(currentCount, maxPerContainer);
                            if (toRemove > 0)
                            {
                                var newCount = currentCount - toRemove;
                                if (idx >= 0)
                                {
                                    children[idx] = new ContainerChildEntry(amount.Uid, newCount);
                                }

                                containerCell.SetContainerChildren(children);
                                remainingCapacity -= toRemove * child.currencyPerAdd;
                            }
                        }
                    }
                }
            }

            // Сначала заполняем существующие стаки
            var existingCells = isAdd
                ? cells.Where(c => !c.IsEmpty && c.Currency.Uid == amount.Uid).OrderBy(c => c.Currency.Value)
                : cells.Where(c => !c.IsEmpty && c.Currency.Uid == amount.Uid).OrderByDescending(c => c.Currency.Value);

            // Adds top up the smallest stacks first and removals drain the largest first. OrderBy
            // buffers the cells before the loop, so changing values inside the loop does not
            // disturb the order.
            foreach (var cell in existingCells)
            {
                if (remainingCapacity <= 0) break;

                var currentValue = cell.Currency.Value;

                // With maxStackSize of 0 or less, a stack takes the whole remainder. Example with
                // maxStackSize 50: adding 20 to a stack of 30 fills it to 50. Removing 60 from
                // stacks of 45 and 30 empties the 45 and leaves 15.
                var toApply = Math.Min(
                    isAdd ? ((maxStackSize <= 0) ? remainingCapacity : maxStackSize - currentValue) : currentValue,
                    remainingCapacity
                );
                var newValue = currentValue + (isAdd ? toApply : -toApply);

                cell.SetCurrency(new CurrencyAmount(amount.Uid, newValue));
                if (newValue == 0) cell.Clear();
                remainingCapacity -= toApply;
            }

            // Затем добавляем в пустые ячейки
            if (isAdd && remainingCapacity > 0)
            {
                // Each empty cell receives at most one full stack, or the whole remainder when
                // stacks are unlimited. Anything left once the empty cells run out makes the
                // result false.
                var emptyCells = cells.Where(c => c.IsEmpty);
                foreach (var cell in emptyCells)
                {
                    if (remainingCapacity <= 0) break;

                    var toApply = maxStackSize <= 0 ? remainingCapacity : Math.Min(maxStackSize, remainingCapacity);
                    cell.SetCurrency(new CurrencyAmount(amount.Uid, toApply));
                    remainingCapacity -= toApply;
                }
            }

            Processed?.Invoke(inventory.Id);
            _repo.Save();

            // True only when the remainder reached exactly 0. False means the add ran out of room
            // or the removal ran short, and the partial change has already been saved.
            return remainingCapacity == 0;
        }
    }
}
