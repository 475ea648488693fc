/*
 * Cleans every object with a CleanableCapability inside a cone cast from the muzzle on each
 * StartFire call, with no cooldown. The cone uses the weapon's range and an angle of at least 30
 * degrees. Equip stores the context that StartFire reads, and the _equipped check keeps StartFire
 * from running without one.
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
    /// Оружие типа швабра: конусная зона мгновенной очистки грязи
    /// </summary>
    public sealed class MopWeapon : IWeapon, ITickable
    {
        private readonly WeaponVo _vo;
        private WeaponContext _ctx;
        private bool _equipped;
        private bool _active;

        public bool IsEquipped
        {
            get { return _equipped; }
        }

        public MopWeapon(WeaponVo vo)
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
            // The angle is floored at 30 degrees. For example, an attackAngle of 10 becomes 30,
            // and 60 stays 60.
            float angle = Mathf.Max(30f, _vo.attackAngle);
            var hits = TargetingUtils.ConeCast(origin, forward, _vo.range, angle, _ctx.DefaultTargetsMask);
            // There is no break, so one call cleans all cleanables found in the cone.
            foreach (var go in hits)
            {
                // Only the hit object's own components are checked, not its parents.
                var cleanable = go.GetComponent<CleanableCapability>();
                if (cleanable == null)
                {
                    continue;
                }
                cleanable.Clean();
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
