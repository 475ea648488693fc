/*
 * Base view for weapons: on Awake it fills missing range and attack angle from the injected
 * weapons config, then aims the muzzle at the center of the main camera's view. Subclasses supply
 * the muzzle and VFX start and stop. In the editor, a selected weapon draws its range sphere and
 * attack arc.
 */
using Core.IdMapping;
using Db.Weapons;
using Game.Core.Uids;
using UnityEngine;
using Zenject;

namespace Game.Weapons.Views {
    public abstract class AWeapon : MonoBehaviour, IWeaponView {
        /// <summary>
        /// ScreenToWorldPoint reads z as distance from the camera, so the muzzle aims at a point 8
        /// units along the view center.
        /// </summary>
        private const float DISTANCE_FROM_CAMERA = 8f;

        [SerializeField]
        private string id;
        [SerializeField]
        private int level = 1;
        [SerializeField]
        private float range;
        [SerializeField]
        private float attackAngle;
        [InjectOptional]
        private IWeaponsBase _weaponsBase;

        /// <summary>
        /// Resolved from the serialized id string on every access.
        /// </summary>
        public Uid Uid => UidMappingService.GetOrCreateUid(id);
        public virtual Transform Muzzle { get; }

        protected float Range => range;

        public abstract void StartVfx();
        public abstract void StopVfx();

        protected virtual void Awake() {
            LoadWeaponData();
            RotateMuzzleToScreenCenter();
        }

        private void RotateMuzzleToScreenCenter() {
            if (Muzzle == null) {
                return;
            }

            var camera = Camera.main;
            if (camera == null) {
                return;
            }

            var screenCenter = new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, DISTANCE_FROM_CAMERA);
            var worldPoint = camera.ScreenToWorldPoint(screenCenter);
            Muzzle.LookAt(worldPoint);
        }

        protected void LoadWeaponData() {
            // A positive inspector value is never overwritten. With range 5 and angle 0, only the
            // angle comes from config.
            if (range > 0f && attackAngle > 0f) {
                return;
            }

            if (_weaponsBase == null) {
                return;
            }

            var weaponConfig = _weaponsBase.GetWeapon(Uid, level);
            // If the returned config has an empty id, both fields stay unchanged.
            if (weaponConfig.id == Uid.Empty) {
                return;
            }

            if (range <= 0f) {
                range = weaponConfig.range;
            }

            if (attackAngle <= 0f) {
                attackAngle = weaponConfig.attackAngle;
            }
        }

        private void OnDrawGizmosSelected() {
            if (range <= 0f) {
                return;
            }

            var origin = Muzzle != null ? Muzzle.position : transform.position;
            var forward = Muzzle != null ? Muzzle.forward : transform.forward;

            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(origin, range);

            // A zero or full-circle angle gets no arc; the sphere alone shows it.
            if (attackAngle <= 0f || attackAngle >= 360f) {
                return;
            }

            Gizmos.color = Color.red;
            var halfAngle = attackAngle * 0.5f;
            const float step = 5f;
            var prev = origin + Quaternion.AngleAxis(-halfAngle, Vector3.up) * forward * range;

            // Draws spokes every 5 degrees around the up axis; angle 90 gives spokes from -40 to
            // 45. The last line closes the fan at the last point reached.
            for (var a = -halfAngle + step; a <= halfAngle; a += step) {
                var point = origin + Quaternion.AngleAxis(a, Vector3.up) * forward * range;
                Gizmos.DrawLine(origin, point);
                Gizmos.DrawLine(prev, point);
                prev = point;
            }

            Gizmos.DrawLine(origin, prev);
        }

        public void SetActive(bool active) {
            gameObject.SetActive(active);
        }
    }
}
