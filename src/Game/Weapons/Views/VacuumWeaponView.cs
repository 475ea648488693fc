/*
 * Drives the vacuum weapon's effects. StartVfx places a suction particle system at the muzzle with
 * short 0.2–0.5 s lifetimes. UpdateVacuumVfx then slides it toward an end point while blending
 * lifetimes back to the asset's original values, and StopVfx restores those values and clears it.
 * UpdateVacuumVfx also switches a second group of particle systems under suckVfx2Root on and off
 * at a given position. PlayBloodVfx detaches the blood object at the muzzle for five seconds,
 * after which a coroutine reparents it. The original lifetime is captured once, before the first
 * override.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Game.Weapons.Views
{
    public sealed class VacuumWeaponView : AWeapon, IVacuumWeaponView
    {
        /// <summary>
        /// One cached wait, shared by all instances.
        /// </summary>
        private static readonly WaitForSeconds BloodDetachTime = new WaitForSeconds(5);
        private static readonly int VacuumingTrigger = Animator.StringToHash("Vacuuming");

        [SerializeField] private ParticleSystem suckVfx;
        [SerializeField] private Transform suckVfx2Root;
        [SerializeField] private Transform muzzleTransform;
        [SerializeField] private Animator animator;
        /// <summary>
        /// Defaults to every layer; it is only exposed through Vfx2RaycastMask and is not read by
        /// this class.
        /// </summary>
        [SerializeField] private LayerMask vacuumRaycastMask = ~0;

        public GameObject bloodGo;
        public ParticleSystem bloodVfxOne;
        public ParticleSystem bloodVfxTwo;

        /// <summary>
        /// Handle of the pending reparent coroutine, cleared when it finishes or is replaced.
        /// </summary>
        private Coroutine _bloodReparentRoutine;

        private ParticleSystem.MinMaxCurve _vacuumOriginalStartLifetime;
        /// <summary>
        /// Set once the asset's start lifetime has been saved; later StartVfx calls keep the first
        /// saved value.
        /// </summary>
        private bool _vacuumOriginalStartLifetimeCaptured;

        private ParticleSystem[] _suckVfx2Particles;
        /// <summary>
        /// Tracks whether the secondary group was started, so UpdateVacuumVfx plays or stops it
        /// only on a change.
        /// </summary>
        private bool _suckVfx2Playing;

        private const float VfxMoveTime = 1.0f;
        private const float VfxStartLifetimeMin = 0.2f;
        private const float VfxStartLifetimeMax = 0.5f;

        public override Transform Muzzle => muzzleTransform;
        public LayerMask Vfx2RaycastMask => vacuumRaycastMask;

        protected override void Awake()
        {
            base.Awake();

            // Unity's bool conversion also treats a destroyed object as missing.
            if (!suckVfx)
            {
                throw new System.NullReferenceException($"SuckVfx is null on {name}");
            }

            if (!suckVfx2Root)
            {
                throw new System.NullReferenceException($"SuckVfx2Root is null on {name}");
            }

            // Effects start idle and parked at the end pose until StartVfx.
            suckVfx.Stop();

            StopSuckVfx2(ParticleSystemStopBehavior.StopEmittingAndClear);
            SetupVfxPosition();

            _suckVfx2Particles = GetSuckVfx2Particles();
        }

        public override void StartVfx()
        {
            if (muzzleTransform == null)
            {
                throw new System.NullReferenceException($"MuzzleTransform is null on {name}");
            }

            // Must run before the override below, or the saved original would be the temporary
            // 0.2–0.5 range.
            CaptureOriginalLifetimeIfNeeded();

            suckVfx.transform.position = muzzleTransform.position;
            SetStartLifetimeTwoConstants(suckVfx, VfxStartLifetimeMin, VfxStartLifetimeMax);

            StopSuckVfx2(ParticleSystemStopBehavior.StopEmittingAndClear);
            _suckVfx2Playing = false;

            suckVfx.Play();
        }

        public override void StopVfx()
        {
            RestoreOriginalLifetimeIfNeeded();

            suckVfx.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);

            StopSuckVfx2(ParticleSystemStopBehavior.StopEmittingAndClear);
            _suckVfx2Playing = false;
        }

        public void PlayBloodVfx()
        {
            animator?.SetTrigger(VacuumingTrigger);
            
            if (bloodGo != null)
            {
                Transform bloodRoot = bloodGo.transform;
                
                if (muzzleTransform != null)
                {
                    // Stopping the earlier coroutine restarts the five-second timer, so an older
                    // wait cannot reattach blood that was just detached again.
                    if (_bloodReparentRoutine != null)
                    {
                        StopCoroutine(_bloodReparentRoutine);
                        _bloodReparentRoutine = null;
                    }

                    // The blood starts at the muzzle; detaching with worldPositionStays then keeps
                    // it where it was spawned instead of following the muzzle.
                    bloodRoot.SetParent(muzzleTransform, false);
                    bloodRoot.localPosition = Vector3.zero;
                    bloodRoot.SetParent(null, true);
                    _bloodReparentRoutine = StartCoroutine(ReturnBloodToMuzzleAfterDelay(bloodRoot));
                }
            }
            
            bloodVfxOne?.Play();
            bloodVfxTwo?.Play();
        }


        private IEnumerator ReturnBloodToMuzzleAfterDelay(Transform bloodRoot)
        {
            yield return BloodDetachTime;

            // Возвращаем в иерархию дула
            bloodRoot.SetParent(muzzleTransform, false);

            // Для VFX обычно удобно сбросить локальную позицию в ноль
            bloodRoot.localPosition = Vector3.zero;
            // Clearing the handle marks that no reparent is pending.
            _bloodReparentRoutine = null;
        }

        public void UpdateVacuumVfx(float ramp01, Vector3 muzzlePosition, Vector3 endPosition, bool vfx2Active,
            Vector3 vfx2Position)
        {
            // ramp01 0 puts the emitter at the muzzle and 1 puts it at endPosition; Mathf.Lerp
            // also clamps, so the lifetime blend below stays in range too.
            Vector3 pos = Vector3.Lerp(muzzlePosition, endPosition, Mathf.Clamp01(ramp01));
            suckVfx.transform.position = pos;

            // Points from the emitter back to the muzzle; at ramp 0 the vector is zero, and the
            // previous rotation is kept.
            Vector3 dir = (muzzlePosition - pos).normalized;

            if (dir.sqrMagnitude > 0.0001f)
            {
                suckVfx.transform.rotation = Quaternion.LookRotation(dir);
            }

            if (_vacuumOriginalStartLifetimeCaptured)
            {
                ParticleSystem.MainModule main = suckVfx.main;

                GetMinMaxLifetime(_vacuumOriginalStartLifetime, out float origMin, out float origMax);
                // Example: an original lifetime of 2–4 s at ramp 0.5 gives 1.1–2.25 s.
                main.startLifetime = new ParticleSystem.MinMaxCurve(
                    Mathf.Lerp(VfxStartLifetimeMin, origMin, ramp01),
                    Mathf.Lerp(VfxStartLifetimeMax, origMax, ramp01)
                );


                // At full ramp the saved curve itself is restored, which also covers the modes
                // that GetMinMaxLifetime reduces to one constant.
                if (ramp01 >= 1.0f)
                {
                    main.startLifetime = _vacuumOriginalStartLifetime;
                }
            }


            if (vfx2Active)
            {
                suckVfx2Root.position = vfx2Position;

                // Plays only on the off-to-on transition; the position still follows every call.
                if (!_suckVfx2Playing)
                {
                    _suckVfx2Playing = true;
                    PlaySuckVfx2();
                }
            }
            else if (_suckVfx2Playing)
            {
                _suckVfx2Playing = false;
                StopSuckVfx2(ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }

        private void CaptureOriginalLifetimeIfNeeded()
        {
            if (_vacuumOriginalStartLifetimeCaptured)
            {
                return;
            }

            ParticleSystem.MainModule main = suckVfx.main;
            _vacuumOriginalStartLifetime = main.startLifetime;
            _vacuumOriginalStartLifetimeCaptured = true;
        }

        private void RestoreOriginalLifetimeIfNeeded()
        {
            if (!_vacuumOriginalStartLifetimeCaptured)
            {
                return;
            }

            ParticleSystem.MainModule main = suckVfx.main;
            main.startLifetime = _vacuumOriginalStartLifetime;
        }

        private static void SetStartLifetimeTwoConstants(ParticleSystem ps, float min, float max)
        {
            ParticleSystem.MainModule main = ps.main;
            main.startLifetime = new ParticleSystem.MinMaxCurve(min, max);
        }

        private static void GetMinMaxLifetime(ParticleSystem.MinMaxCurve curve, out float min, out float max)
        {
            // Constant yields the same value for both ends; curve modes and any other mode fall
            // back to curve.constant.
            switch (curve.mode)
            {
                case ParticleSystemCurveMode.Constant:
                    min = curve.constant;
                    max = curve.constant;
                    break;

                case ParticleSystemCurveMode.TwoConstants:
                    min = curve.constantMin;
                    max = curve.constantMax;
                    break;

                case ParticleSystemCurveMode.Curve:
                case ParticleSystemCurveMode.TwoCurves:
                default:
                    min = curve.constant;
                    max = curve.constant;
                    break;
            }
        }

        private void PlaySuckVfx2()
        {
            // Re-queries the children when the cached array is empty.
            if (_suckVfx2Particles == null || _suckVfx2Particles.Length == 0)
            {
                _suckVfx2Particles = GetSuckVfx2Particles();
            }

            for (int i = 0; i < _suckVfx2Particles.Length; i++)
            {
                _suckVfx2Particles[i].Play();
            }
        }

        private void SetupVfxPosition()
        {
            // Range comes from the base class; without a muzzle or a positive range, the effects
            // keep their scene pose.
            if (Muzzle == null || Range <= 0f)
            {
                return;
            }

            (Vector3 endPos, Quaternion endRot) = GetEndVfxPose();

            suckVfx.transform.position = endPos;
            suckVfx.transform.rotation = endRot;
            suckVfx2Root.position = endPos;
            suckVfx2Root.rotation = endRot;
        }

        private (Vector3 endPos, Quaternion endRot) GetEndVfxPose()
        {
            if (Muzzle == null)
            {
                return (transform.position, transform.rotation);
            }

            Vector3 muzzlePos = Muzzle.position;
            // Example: Range 5 with the muzzle facing +Z puts the end 5 units ahead, with a
            // rotation facing back along −Z toward the muzzle.
            Vector3 endPos = muzzlePos + (Muzzle.forward * Range);

            Vector3 dir = (muzzlePos - endPos).normalized;
            Quaternion endRot = dir.sqrMagnitude > 0.0001f
                ? Quaternion.LookRotation(dir)
                : Muzzle.rotation;

            return (endPos, endRot);
        }

        private ParticleSystem[] GetSuckVfx2Particles(bool includeInactive = true)
        {
            if (suckVfx2Root == null)
            {
                return Array.Empty<ParticleSystem>();
            }

            // Includes inactive children by default, so disabled systems are also played and
            // stopped.
            return suckVfx2Root.GetComponentsInChildren<ParticleSystem>(includeInactive);
        }

        private void StopSuckVfx2(ParticleSystemStopBehavior stopBehavior)
        {
            // Queries the children on each call instead of using the cached array, so stopping
            // also covers systems added since Awake.
            ParticleSystem[] ps = GetSuckVfx2Particles(includeInactive: true);

            for (int i = 0; i < ps.Length; i++)
            {
                ps[i].Stop(true, stopBehavior);
            }
        }
    }
}
