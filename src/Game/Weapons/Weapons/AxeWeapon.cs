/*
 * Performs an instant strike on each StartFire call, with no cooldown. It casts a cone from the
 * muzzle using the weapon's range and angle, then damages the first returned object that has a
 * DestructibleCapability. Equip stores the context that StartFire reads. The _equipped check stops
 * StartFire from using a context before Equip.
 */
using Db.Weapons;
using Game.Core.Uids;
using Game.Weapons.Capabilities;
using Game.Weapons.Core;
using Game.Weapons.Utils;
using UnityEngine;
using Zenject;

namespace Game.Weapons.Weapons
{
    /// <summary>
    /// Оружие типа топор: мгновенный удар по первому разрушаемому объекту в конусе
    /// </summary>
    public sealed class AxeWeapon : IWeapon, ITickable
    {
        private readonly WeaponVo _vo;
        private WeaponContext _ctx;
        private bool _equipped;
        private bool _active;

        public bool IsEquipped
        {
            get { return _equipped; }
        }

        public AxeWeapon(WeaponVo vo)
        {
            _vo = vo;
        }

        public void Equip(WeaponContext context, Uid weaponUid, int level)
        {
            _ctx = context;
            _equipped = true;
        }

        public void Unequip()
        {
            _equipped = false;
        }

        public void StartFire()
        {
            if (!_equipped)
            {
                return;
            }
            Vector3 origin = _ctx.Muzzle.position;
            Vector3 forward = _ctx.Muzzle.forward;
            // The angle is floored at 5 degrees. For example, an attackAngle of 0 becomes 5, while
            // 45 stays 45.
            float angle = Mathf.Max(5f, _vo.attackAngle);
            var hits = TargetingUtils.ConeCast(origin, forward, _vo.range, angle, _ctx.DefaultTargetsMask);
            // The order returned by ConeCast decides which object is struck, because the loop
            // stops after the first destructible.
            foreach (var go in hits)
            {
                // Only the object's own components are checked, not its parents or children.
                var dest = go.GetComponent<DestructibleCapability>();
                if (dest == null)
                {
                    continue;
                }
                // The dps value is applied as one hit's damage, floored at 1. For example, 0.4
                // becomes 1.
                dest.ApplyDamage(Mathf.Max(1f, _vo.dps));
                break;
            }
        }

        public void Tick()
        {
        }

        public void StopFire()
        {
            _active = false;
        }
    }
}
