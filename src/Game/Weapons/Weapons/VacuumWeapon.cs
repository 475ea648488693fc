using System.Linq;
using Db.Containers;
using Db.Gatherable;
using Db.Weapons;
using Game.Core.Interfaces;
using Game.Core.Uids;
using Game.Currency;
using Game.Inventory;
using Game.UI.Hud;
using Game.Weapons.Capabilities;
using Game.Weapons.Core;
using Game.Weapons.Signals;
using Game.Weapons.Utils;
using Game.Weapons.Views;
using UnityEngine;
using Zenject;

namespace Game.Weapons.Weapons
{
    /// <summary>
    /// Suction weapon: while firing it pulls the nearest suckable or gatherable in its cone for the
    /// suction time, then captures it and puts the gathered currency into the vacuum's container
    /// cell in the player's inventory.
    /// </summary>
    public sealed class VacuumWeapon : IWeapon, ITickable
    {
        private const float DefaultSuctionTime = 1f;
        private readonly WeaponVo _vo;
        private WeaponContext _ctx;
        private bool _equipped;
        private bool _firing;
        private float _fireTime;
        private float _suctionTime;
        private GameObject _target;
        private SuckableCapability _suckable;
        private IGatherable _gatherable;
        private GatherableVo _gatherableVo;

        public bool IsEquipped
        {
            get { return _equipped; }
        }

        public VacuumWeapon(WeaponVo vo)
        {
            _vo = vo;
        }

        /// <summary>
        /// Suction time is never shorter than 1 s; e.g. activationDelay 0.5 gives 1, 2 gives 2.
        /// </summary>
        private float RequiredTime
        {
            get { return Mathf.Max(DefaultSuctionTime, (float)_vo.activationDelay); }
        }

        public void Equip(WeaponContext context, Uid weaponUid, int level)
        {
            _ctx = context;
            _equipped = true;
            _firing = false;
            ClearTarget();
            _ctx?.Signals?.Fire(new VacuumContainerBarVisibleSignal(true));
            PublishCapacity();
        }

        public void Unequip()
        {
            StopFire();
            _equipped = false;
            _ctx?.Signals?.Fire(new VacuumContainerBarVisibleSignal(false));
        }

        public void StartFire()
        {
            // Suction cannot start without an equipped weapon and a muzzle transform.
            if (!_equipped || _ctx?.Muzzle == null)
            {
                return;
            }
            _firing = true;
            _fireTime = 0f;
            _ctx.CurrentView?.StartVfx();
        }

        public void StopFire()
        {
            if (!_firing)
            {
                return;
            }
            _firing = false;
            // Releasing early empties the target's bar; its progress is not kept.
            ReleaseTarget();
            _ctx?.CurrentView?.StopVfx();
        }

        public void Tick()
        {
            if (!_equipped || !_firing || _ctx?.Muzzle == null)
            {
                return;
            }

            Transform muzzle = _ctx.Muzzle;
            _fireTime += Time.deltaTime;

            GameObject found = FindTarget(muzzle);
            if (found != _target)
            {
                // Progress belongs to one target, so losing or switching it starts over.
                ReleaseTarget();
                if (found != null && !Acquire(found))
                {
                    return;
                }
            }

            if (_target != null)
            {
                _suctionTime += Time.deltaTime;
                _suckable?.OnSuctionProgress(_suctionTime, RequiredTime);
                _gatherable?.UpdateSuctionTime(_suctionTime, RequiredTime);
            }

            UpdateVfx(muzzle);

            if (_target != null && _suctionTime >= RequiredTime)
            {
                Capture();
            }
        }

        /// <summary>
        /// The current target keeps priority while it stays in the cone; otherwise the nearest
        /// uncaptured suckable or gatherable is taken.
        /// </summary>
        private GameObject FindTarget(Transform muzzle)
        {
            GameObject nearest = null;
            float nearestDistance = float.MaxValue;
            var hits = TargetingUtils.ConeCast(muzzle.position, muzzle.forward, _vo.range, _vo.attackAngle,
                _ctx.DefaultTargetsMask);
            foreach (var go in hits)
            {
                var suckable = go.GetComponentInParent<SuckableCapability>();
                if (suckable != null ? suckable.IsCaptured : go.GetComponentInParent<IGatherable>() == null)
                {
                    continue;
                }
                if (go == _target)
                {
                    return go;
                }
                float distance = (go.transform.position - muzzle.position).sqrMagnitude;
                if (distance < nearestDistance)
                {
                    nearest = go;
                    nearestDistance = distance;
                }
            }
            return nearest;
        }

        private bool Acquire(GameObject go)
        {
            var suckable = go.GetComponentInParent<SuckableCapability>();
            var gatherable = go.GetComponentInParent<IGatherable>();
            // A target without a gatherable row can still be sucked up; it just adds nothing.
            GatherableVo vo = _ctx.GatherableDb?.GetGatherable(suckable != null ? suckable.Uid : gatherable.Uid);
            if (!HasSpaceFor(vo))
            {
                return false;
            }

            _target = go;
            _suckable = suckable;
            _gatherable = gatherable;
            _gatherableVo = vo;
            _suctionTime = 0f;
            // The muzzle is where a captured suckable flies to.
            _suckable?.OnSuctionStart(_ctx.Muzzle);
            return true;
        }

        private void Capture()
        {
            // The container may have filled from elsewhere during suction.
            if (!HasSpaceFor(_gatherableVo))
            {
                return;
            }

            SuckableCapability suckable = _suckable;
            IGatherable gatherable = _gatherable;
            GatherableVo vo = _gatherableVo;
            // Cleared first, so a no-space signal fired below does not reset the captured target.
            ClearTarget();

            // End before Gather: NpcView.OnCapture leaves an already captured object to its flight.
            suckable?.OnSuctionEnd(true, _vo.range);
            gatherable?.Gather(_ctx.Muzzle);

            if (vo != null)
            {
                AddToContainer(vo);
            }
        }

        private void AddToContainer(GatherableVo vo)
        {
            int freeUnits = GetFreeUnits(vo.currencyId, out ChildCurrencyVo child);
            // Capped at the free units so CurrencyStacker puts it all in the container cell and
            // none spills into other cells; e.g. 3 with 1 unit free and currencyPerAdd 1 adds 1.
            long amount = System.Math.Min(vo.currencyAmount, (long)freeUnits * child.currencyPerAdd);
            // The player's wallet change is mirrored into the inventory by InventoryService, where
            // CurrencyStacker fills the container cell first.
            _ctx.Currency?.Add(_ctx.Player.Uid, new CurrencyAmount(vo.currencyId, amount));
            PublishCapacity();
            HasSpaceFor(vo);
        }

        /// <summary>
        /// Fires VacuumContainerHasNoSpaceSignal and returns false when the container cannot take
        /// another unit of the gatherable's currency; the controller then stops firing.
        /// </summary>
        private bool HasSpaceFor(GatherableVo vo)
        {
            if (vo == null || GetFreeUnits(vo.currencyId, out _) > 0)
            {
                return true;
            }
            _ctx.Signals?.Fire(new VacuumContainerHasNoSpaceSignal());
            return false;
        }

        /// <summary>
        /// Zero when the player has no vacuum cell or the container does not hold this currency.
        /// </summary>
        private int GetFreeUnits(Uid childCurrencyId, out ChildCurrencyVo child)
        {
            child = null;
            if (!TryGetContainerCell(out ContainerVo container, out IInventoryCell cell))
            {
                return 0;
            }
            child = container.childCurrencies?.FirstOrDefault(c => c.childCurrencyId == childCurrencyId);
            if (child == null)
            {
                return 0;
            }
            int count = cell.ContainerChildren?.FirstOrDefault(e => e.childCurrencyId == childCurrencyId).count ?? 0;
            return child.capacity - count;
        }

        /// <summary>
        /// The container is the vacuum's own currency; its cell is the first in the player's
        /// inventory holding that currency, as CurrencyStacker picks it.
        /// </summary>
        private bool TryGetContainerCell(out ContainerVo container, out IInventoryCell cell)
        {
            container = null;
            cell = null;
            if (_ctx?.ContainersDb == null || !_ctx.ContainersDb.TryGetContainer(_vo.currencyId, out container))
            {
                return false;
            }
            var inventory = _ctx.InventoryRepo?.Get(_ctx.Player.Uid);
            var containerUid = container.currencyId;
            cell = inventory?.Cells.FirstOrDefault(c => !c.IsEmpty && c.Currency.Uid == containerUid);
            return cell != null;
        }

        /// <summary>
        /// The bar shows units held against the summed capacity of the container's children.
        /// </summary>
        private void PublishCapacity()
        {
            if (_ctx?.Signals == null)
            {
                return;
            }
            bool hasCell = TryGetContainerCell(out ContainerVo container, out IInventoryCell cell);
            int max = container?.childCurrencies?.Sum(c => c.capacity) ?? 0;
            int current = hasCell ? cell.GetContainerFillTotal() : 0;
            _ctx.Signals.Fire(new UpdateVacuumContainerCapacitySignal(current, max));
        }

        private void UpdateVfx(Transform muzzle)
        {
            if (!(_ctx.CurrentView is IVacuumWeaponView view))
            {
                return;
            }
            Vector3 origin = muzzle.position;
            // The stream grows over one suction time toward the target, or full range without one.
            Vector3 end = _target != null ? _target.transform.position : origin + muzzle.forward * _vo.range;
            float ramp = Mathf.Clamp01(_fireTime / RequiredTime);
            // The second effect sits where the stream meets a surface.
            bool contact = TargetingUtils.RaycastFirst(origin, muzzle.forward, _vo.range, view.Vfx2RaycastMask,
                out RaycastHit hit);
            view.UpdateVacuumVfx(ramp, origin, end, contact, contact ? hit.point : end);
        }

        private void ReleaseTarget()
        {
            // An object switched off elsewhere (pooled, gathered) is left off, since ResetSuction
            // would switch it back on.
            if (_suckable != null && _suckable.gameObject.activeInHierarchy)
            {
                _suckable.ResetSuction();
            }
            _gatherable?.ResetSuctionBar();
            ClearTarget();
        }

        private void ClearTarget()
        {
            _target = null;
            _suckable = null;
            _gatherable = null;
            _gatherableVo = null;
            _suctionTime = 0f;
        }
    }
}
