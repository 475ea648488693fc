/*
 * Holds the shared dependencies and settings that WeaponController builds in Initialize and passes
 * to WeaponFactory and to each weapon's Equip. Muzzle and CurrentView are rewritten on equip and
 * unequip. Because the same instance is held throughout, weapons see those changes.
 */
using UnityEngine;
using Zenject;
using Game.Core.Uids;
using Db.Weapons;
using Game.Characters.Interfaces;
using Game.Currency;
using Game.Inventory.Abstractions;
using IInventoryRepository = Game.Inventory.Abstractions.IInventoryRepository;
using Db.Gatherable;
using Game.Weapons.Views;
using Db.Containers;
using Game.Buffs;

namespace Game.Weapons.Core
{
    public sealed class WeaponContext
    {
        public IWeaponsBase WeaponsDb;
        public Transform Muzzle;
        public IPlayer Player;
        public SignalBus Signals;
        public ICurrencyService Currency;
        public IGatherableBase GatherableDb;
        public IInventoryRepository InventoryRepo;
        public IContainersBase ContainersDb;
        public BuffSystem Buffs;
        public LayerMask DefaultTargetsMask;
        public LayerMask MeleeTargetsMask;
        public IWeaponView CurrentView;
    }
}
