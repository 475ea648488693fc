/*
 * Splits a melee attack into two steps. StartFire arms the attack, starts the view's VFX and sets
 * a cooldown. The hit itself happens only when a MeleeHitFrameSignal carrying this weapon's uid
 * arrives through the context's signals, which Equip subscribes to and Unequip unsubscribes from.
 * PerformHit raycasts from the camera first and falls back to the muzzle. It then applies the
 * first matching capability on the hit collider or its parents, in this order: cleanable, NPC
 * melee target, then destructible.
 */
using Game.Core.Uids;
using Db.Weapons;
using Game.Weapons.Capabilities;
using Game.Weapons.Core;
using Game.Weapons.Signals;
using Game.Weapons.Utils;
using UnityEngine;

namespace Game.Weapons.Weapons
{
    public sealed class MeleeWeapon : IWeapon
    {
        /// <summary>
        /// This is the minimum cooldown in seconds between accepted StartFire calls.
        /// </summary>
        private const float DefaultActivationDelay = 0.3f;
        /// <summary>
        /// The camera ray starts slightly ahead of the camera position.
        /// </summary>
        private const float CameraOriginForwardOffset = 0.05f;
        private readonly WeaponVo _vo;
        private WeaponContext _ctx;
        private bool _equipped;
        /// <summary>
        /// StartFire calls made before this Time.time value are ignored.
        /// </summary>
        private float _nextAttackTime;
        /// <summary>
        /// This is true from an accepted StartFire until a matching hit frame consumes it, so each
        /// arming yields at most one hit.
        /// </summary>
        private bool _attackArmed;
        private Uid _weaponUid;
        private Camera _cachedCamera;

        public bool IsEquipped
        {
            get { return _equipped; }
        }

        public MeleeWeapon(WeaponVo vo)
        {
            _vo = vo;
        }

        public void Equip(WeaponContext context, Uid weaponUid, int level)
        {
            _ctx = context;
            _equipped = true;
            _nextAttackTime = 0f;
            _attackArmed = false;
            _weaponUid = weaponUid;
            _cachedCamera = Camera.main;
            // Hits arrive only through this subscription. Without it, an armed attack never lands.
            _ctx?.Signals?.Subscribe<MeleeHitFrameSignal>(OnMeleeHitFrame);
        }

        public void Unequip()
        {
            _equipped = false;
            // Disarming here makes any hit-frame signal that arrives after unequipping do nothing.
            _attackArmed = false;
            _ctx?.Signals?.TryUnsubscribe<MeleeHitFrameSignal>(OnMeleeHitFrame);
        }

        public void StartFire()
        {
            if (!_equipped || _ctx?.Muzzle == null)
            {
                return;
            }
            if (Time.time < _nextAttackTime)
            {
                return;
            }
            // For example, an activationDelay of 0.1 gives a 0.3 s cooldown, and 0.5 gives 0.5 s,
            // counted from the press.
            float delay = Mathf.Max(DefaultActivationDelay, (float)_vo.activationDelay);
            _nextAttackTime = Time.time + delay;
            _attackArmed = true;
            _ctx?.CurrentView?.StartVfx();
        }

        private void OnMeleeHitFrame(MeleeHitFrameSignal signal)
        {
            if (!_equipped || !_attackArmed)
            {
                return;
            }
            // Signals may come from other weapons' animations, so only the uid given at Equip
            // counts.
            if (signal.WeaponUid != _weaponUid)
            {
                return;
            }
            // Disarming happens before the hit, so a repeated signal for the same frame cannot
            // strike twice.
            _attackArmed = false;
            PerformHit();
        }

        private void PerformHit()
        {
            if (_ctx?.Muzzle == null)
            {
                return;
            }

            // A missing cache falls back to Camera.main and stores it when found.
            Camera cam = _cachedCamera != null ? _cachedCamera : Camera.main;
            if (cam != null)
            {
                _cachedCamera = cam;
            }

            RaycastHit hit;
            Vector3 rayOrigin;
            Vector3 rayDir;
            if (cam != null)
            {
                rayDir = cam.transform.forward;
                rayOrigin = cam.transform.position + rayDir * CameraOriginForwardOffset;
                // If the camera ray finds nothing within range, a second ray from the muzzle is
                // tried before giving up.
                if (!TargetingUtils.RaycastFirst(rayOrigin, rayDir, _vo.range, _ctx.MeleeTargetsMask, out hit))
                {
                    rayOrigin = _ctx.Muzzle.position;
                    rayDir = _ctx.Muzzle.forward;
                    if (!TargetingUtils.RaycastFirst(rayOrigin, rayDir, _vo.range, _ctx.MeleeTargetsMask, out hit))
                    {
                        return;
                    }
                }
            }
            else
            {
                rayOrigin = _ctx.Muzzle.position;
                rayDir = _ctx.Muzzle.forward;
                if (!TargetingUtils.RaycastFirst(rayOrigin, rayDir, _vo.range, _ctx.MeleeTargetsMask, out hit))
                {
                    return;
                }
            }

            Collider col = hit.collider;
            if (col == null)
            {
                return;
            }
            // The damage is dps floored at 1. For example, a dps of 0 becomes 1.
            float dmg = Mathf.Max(1f, _vo.dps);

            // Only the first matching capability is used. A collider under a cleanable object is
            // cleaned and never damaged.
            var cleanable = col.GetComponentInParent<CleanableCapability>();
            if (cleanable != null)
            {
                cleanable.Clean();
                return;
            }
            var meleeTarget = col.GetComponentInParent<NpcMeleeTargetCapability>();
            if (meleeTarget != null)
            {
                meleeTarget.ApplyHit(dmg);
                return;
            }
            var dest = col.GetComponentInParent<DestructibleCapability>();
            if (dest != null)
            {
                // The ray origin that produced the hit is passed along with the damage.
                dest.ApplyDamage(dmg, rayOrigin);
                return;
            }
        }

        public void StopFire()
        {
        }
    }
}
