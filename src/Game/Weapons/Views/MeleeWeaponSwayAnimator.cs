/*
 * Adds procedural sway to a melee weapon by offsetting a root transform from the local pose
 * captured in Awake. Each frame, Update decides whether sway may run: from the injected player's
 * state when usePlayerState is set and a state exists, otherwise from how far the player or
 * transform root moved since the last frame. A looping DOTween tween advances a cycle value that
 * ApplyProceduralSway turns into sine offsets, mixing idle and movement patterns by a blend that
 * Update eases toward 0 or 1. NotifyAttack kills the tween and holds sway off briefly.
 */
using DG.Tweening;
using Game.Characters.Interfaces;
using UnityEngine;
using Zenject;

namespace Game.Weapons.Views
{
    public sealed class MeleeWeaponSwayAnimator : MonoBehaviour
    {
        [Header("Main")]
        [SerializeField] private bool enabledSway = true;
        [SerializeField] private bool usePlayerState = true;

        [SerializeField] private float idleSwayPeriod = 4f; // sec
        [SerializeField] private float moveSwayPeriod = 1.3f; // sec

        /// <summary>
        /// Hidden from the Inspector but still serialized: idleResumeDelay is how long NotifyAttack
        /// holds sway off, stationaryGrace how long the player must stay still before sway restarts
        /// in position mode, and stationaryEpsilon the per-frame distance that counts as moving.
        /// </summary>
        [SerializeField, HideInInspector] private float idleResumeDelay = 0.4f;
        [SerializeField, HideInInspector] private float stationaryGrace = 0.25f;
        [SerializeField, HideInInspector] private float stationaryEpsilon = 0.003f;

        /// <summary>
        /// Per-axis amplitudes are local-space units; frequencies are multiples of the sway cycle,
        /// and phases are in degrees, converted to radians when applied.
        /// </summary>
        [SerializeField, HideInInspector] private Vector3 idleSwayPosAmplitude = new Vector3(0.008f, 0.006f, 0.004f);
        [SerializeField, HideInInspector] private Vector3 idleSwayPosFrequency = new Vector3(1f, 2f, 1f);
        [SerializeField, HideInInspector] private Vector3 idleSwayPosPhaseDeg = new Vector3(0f, 90f, 180f);

        [SerializeField, HideInInspector] private Vector3 idleSwayRotAmplitudeDeg = new Vector3(0.8f, 0.6f, 1.2f);
        [SerializeField, HideInInspector] private Vector3 idleSwayRotFrequency = new Vector3(1f, 0.5f, 1.5f);
        [SerializeField, HideInInspector] private Vector3 idleSwayRotPhaseDeg = new Vector3(30f, 0f, 60f);

        [SerializeField, HideInInspector] private Vector3 moveSwayPosAmplitude = new Vector3(0.012f, 0.01f, 0.008f);
        [SerializeField, HideInInspector] private Vector3 moveSwayPosFrequency = new Vector3(1f, 2f, 1f);
        [SerializeField, HideInInspector] private Vector3 moveSwayPosPhaseDeg = new Vector3(0f, 0f, 180f);

        [SerializeField, HideInInspector] private Vector3 moveSwayRotAmplitudeDeg = new Vector3(1.2f, 1f, 1.6f);
        [SerializeField, HideInInspector] private Vector3 moveSwayRotFrequency = new Vector3(1f, 1f, 1.5f);
        [SerializeField, HideInInspector] private Vector3 moveSwayRotPhaseDeg = new Vector3(0f, 0f, 0f);

        /// <summary>
        /// MoveTowards rates per second for the move blend: 8 takes it from 0 to 1 in 0.125 s, and
        /// 10 takes it back down in 0.1 s.
        /// </summary>
        [SerializeField, HideInInspector] private float stateBlendInSpeed = 8f;
        [SerializeField, HideInInspector] private float stateBlendOutSpeed = 10f;
        [SerializeField] private Transform swayRoot;
        /// <summary>
        /// Optional injection; when absent, movement is detected from the transform root's position
        /// instead of the player's state.
        /// </summary>
        [Inject(Optional = true)] private IPlayer _player;

        private Tween _swayTween;
        private Vector3 _baseLocalPos;
        private Quaternion _baseLocalRot;

        private Vector3 _lastPlayerPos;
        private float _lastMoveTime;
        private float _suppressedUntil;
        private float _moveBlend01;
        /// <summary>
        /// Last cycle value the tween applied; a new tween starts from here, so a restart continues
        /// the sway phase instead of snapping back to zero.
        /// </summary>
        private float _swayCycle;
        /// <summary>
        /// Overwrites the serialized settings, and a null root falls back to this transform. The
        /// base pose is not re-read here, so offsets stay relative to the pose captured in Awake.
        /// </summary>
        public void Configure(bool enabled, bool useState, Transform root, float idlePeriod, float movePeriod)
        {
            enabledSway = enabled;
            usePlayerState = useState;
            swayRoot = root != null ? root : transform;
            idleSwayPeriod = idlePeriod;
            moveSwayPeriod = movePeriod;
        }
        public void NotifyAttack()
        {
            // Sway stays off until this time, at least 0.01 s from now; the tween is killed
            // without resetting the pose, so the root stays where the last sway frame left it.
            _suppressedUntil = Time.time + Mathf.Max(0.01f, idleResumeDelay);
            StopSway(false);
        }


        private void Awake()
        {
            if (swayRoot == null)
            {
                swayRoot = transform;
            }

            _baseLocalPos = swayRoot.localPosition;
            _baseLocalRot = swayRoot.localRotation;
            _lastPlayerPos = GetPlayerPosition();
            _lastMoveTime = Time.time;
        }

        private void OnDisable()
        {
            StopSway(false);
        }

        private void Update()
        {
            if (!enabledSway || swayRoot == null)
            {
                return;
            }

            // State mode: the blend tracks the state every frame, even while suppressed, and sway
            // resumes as soon as suppression ends, with no stationary grace. A null state falls
            // through to position mode below.
            if (usePlayerState && _player != null && _player.CurrentState != null)
            {
                bool targetMoving = IsMoveState(_player.CurrentState.Value);
                UpdateMoveBlend(targetMoving ? 1f : 0f);

                if (Time.time < _suppressedUntil)
                {
                    StopSway(false);
                    return;
                }

                StartSwayIfNeeded();
                return;
            }

            // Position mode: a frame-to-frame move beyond stationaryEpsilon (0.003 units, about
            // 0.18 units per second at 60 fps) kills the tween and drives the blend toward 1.
            Vector3 playerPos = GetPlayerPosition();
            if ((playerPos - _lastPlayerPos).sqrMagnitude > stationaryEpsilon * stationaryEpsilon)
            {
                _lastMoveTime = Time.time;
                _lastPlayerPos = playerPos;
                UpdateMoveBlend(1f);
                StopSway(false);
                return;
            }

            _lastPlayerPos = playerPos;
            // With the defaults the blend drops from 1 to 0 in 0.1 s, inside the 0.25 s grace, so
            // sway restarted in this mode begins on the idle pattern.
            UpdateMoveBlend(0f);

            if (Time.time < _suppressedUntil)
            {
                StopSway(false);
                return;
            }

            if (Time.time - _lastMoveTime < stationaryGrace)
            {
                return;
            }

            StartSwayIfNeeded();
        }

        private Vector3 GetPlayerPosition()
        {
            if (_player != null)
            {
                return _player.Position;
            }

            return transform.root != null ? transform.root.position : transform.position;
        }

        private void StartSwayIfNeeded()
        {
            // IsActive is false for a killed tween, so a tween killed by its link on disable is
            // replaced rather than treated as still running.
            if (_swayTween != null && _swayTween.IsActive())
            {
                return;
            }

            // One loop lasts the idle period, at least 0.1 s. Incremental loops keep the value
            // rising from 0 to 1 to 2 instead of jumping back, which keeps non-integer frequencies
            // such as 0.5 and 1.5 continuous across loop boundaries.
            float cycleDuration = Mathf.Max(0.1f, idleSwayPeriod);
            _swayTween = DOVirtual.Float(_swayCycle, _swayCycle + 1f, cycleDuration, ApplyProceduralSway)
                .SetEase(Ease.Linear)
                .SetLoops(-1, LoopType.Incremental)
                .SetLink(gameObject, LinkBehaviour.KillOnDisable)
                .SetUpdate(UpdateType.Normal);
        }

        private void StopSway(bool resetPose)
        {
            if (_swayTween != null)
            {
                _swayTween.Kill(false);
                _swayTween = null;
            }

            if (resetPose && swayRoot != null)
            {
                swayRoot.localPosition = _baseLocalPos;
                swayRoot.localRotation = _baseLocalRot;
            }
        }

        private void ApplyProceduralSway(float cycleT)
        {
            if (swayRoot == null)
            {
                return;
            }

            _swayCycle = cycleT;

            float twoPi = Mathf.PI * 2f;
            float deg2Rad = Mathf.Deg2Rad;
            float idleRad = cycleT * twoPi;
            // The movement pattern runs idlePeriod/movePeriod times per cycle; with 4 s and 1.3 s
            // that is about 3.08, which is one movement period every 1.3 s of real time.
            float moveRad = cycleT * Mathf.Max(0.01f, idleSwayPeriod / Mathf.Max(0.01f, moveSwayPeriod)) * twoPi;

            float idlePosX = Mathf.Sin(idleRad * idleSwayPosFrequency.x + deg2Rad * idleSwayPosPhaseDeg.x);
            float idlePosY = Mathf.Sin(idleRad * idleSwayPosFrequency.y + deg2Rad * idleSwayPosPhaseDeg.y);
            // Z uses cosine, a quarter turn ahead of the sine used on the other axes, before its
            // own phase is added.
            float idlePosZ = Mathf.Cos(idleRad * idleSwayPosFrequency.z + deg2Rad * idleSwayPosPhaseDeg.z);

            float movePosX = Mathf.Sin(moveRad * moveSwayPosFrequency.x + deg2Rad * moveSwayPosPhaseDeg.x);
            float movePosY = Mathf.Sin(moveRad * moveSwayPosFrequency.y + deg2Rad * moveSwayPosPhaseDeg.y);
            float movePosZ = Mathf.Cos(moveRad * moveSwayPosFrequency.z + deg2Rad * moveSwayPosPhaseDeg.z);

            Vector3 idlePosOffset = new Vector3(
                idlePosX * idleSwayPosAmplitude.x,
                idlePosY * idleSwayPosAmplitude.y,
                idlePosZ * idleSwayPosAmplitude.z);

            Vector3 movePosOffset = new Vector3(
                movePosX * moveSwayPosAmplitude.x,
                movePosY * moveSwayPosAmplitude.y,
                movePosZ * moveSwayPosAmplitude.z);

            float idleRotX = Mathf.Sin(idleRad * idleSwayRotFrequency.x + deg2Rad * idleSwayRotPhaseDeg.x);
            float idleRotY = Mathf.Sin(idleRad * idleSwayRotFrequency.y + deg2Rad * idleSwayRotPhaseDeg.y);
            float idleRotZ = Mathf.Sin(idleRad * idleSwayRotFrequency.z + deg2Rad * idleSwayRotPhaseDeg.z);

            float moveRotX = Mathf.Sin(moveRad * moveSwayRotFrequency.x + deg2Rad * moveSwayRotPhaseDeg.x);
            float moveRotY = Mathf.Sin(moveRad * moveSwayRotFrequency.y + deg2Rad * moveSwayRotPhaseDeg.y);
            float moveRotZ = Mathf.Sin(moveRad * moveSwayRotFrequency.z + deg2Rad * moveSwayRotPhaseDeg.z);

            Quaternion idleRotOffset = Quaternion.Euler(
                idleRotX * idleSwayRotAmplitudeDeg.x,
                idleRotY * idleSwayRotAmplitudeDeg.y,
                idleRotZ * idleSwayRotAmplitudeDeg.z);

            Quaternion moveRotOffset = Quaternion.Euler(
                moveRotX * moveSwayRotAmplitudeDeg.x,
                moveRotY * moveSwayRotAmplitudeDeg.y,
                moveRotZ * moveSwayRotAmplitudeDeg.z);

            Vector3 posOffset = Vector3.Lerp(idlePosOffset, movePosOffset, _moveBlend01);
            Quaternion rotOffset = Quaternion.Slerp(idleRotOffset, moveRotOffset, _moveBlend01);

            swayRoot.localPosition = _baseLocalPos + posOffset;
            swayRoot.localRotation = _baseLocalRot * rotOffset;
        }

        private void UpdateMoveBlend(float target01)
        {
            // Rising and falling use different rates; the 0.01 floor keeps a zero setting from
            // freezing the blend.
            float speed = target01 > _moveBlend01 ? stateBlendInSpeed : stateBlendOutSpeed;
            _moveBlend01 = Mathf.MoveTowards(_moveBlend01, target01, Mathf.Max(0.01f, speed) * Time.deltaTime);
        }

        private static bool IsMoveState(CharacterState state)
        {
            // Matches the state's string name, so any other name, including a renamed move state,
            // counts as not moving.
            switch (state.ToString())
            {
                case "Move":
                case "Moving":
                case "Walk":
                case "Walking":
                case "Run":
                case "Running":
                case "Sprint":
                case "Sprinting":
                    return true;
                default:
                    return false;
            }
        }
    }
}
