/*
 * Swings up to three leg meshes about their local Z axis in a sine wave whose speed and amplitude
 * follow the movement's current speed as a fraction of MoveSpeed. Awake caches each mesh's rest
 * rotation and phase offset, and disables the component when it has no movement or no meshes.
 * OnEnable starts a looping linear DOTween that drives _cycle01 from 0 to 1. Each Update smooths
 * the speed, scales the tween's playback rate and writes the rotations. OnDisable kills the tween
 * and restores the rest rotations.
 */
using DG.Tweening;
using UnityEngine;

namespace Game.Characters
{
    /// <summary>
    /// Фазовое вперёд-назад на Z для меша передних лапок, средних и задних.
    /// Скорость качания = SurfaceCrawlerMovement.CurrentSpeed (0…MoveSpeed).
    /// На разных мешах разный сдвиг фазы → ритм «вдоль тела».
    /// Анимируется только локальное вращение мешей, без дочерних костей.
    /// </summary>
    public class SurfaceCrawlerLegAnimator : MonoBehaviour
    {
        [SerializeField] private SurfaceCrawlerMovement _movement;

        [Tooltip("Меш передних лапок (левая+правая в одном).")]
        [SerializeField] private Transform _frontLegsMesh;

        [Tooltip("Меш средних лапок.")]
        [SerializeField] private Transform _middleLegsMesh;

        [Tooltip("Меш задних лапок.")]
        [SerializeField] private Transform _backLegsMesh;

        [SerializeField] private float _maxSwingDegrees = 11f;

        [Tooltip("Полных циклов качания в секунду при CurrentSpeed = MoveSpeed.")]
        [SerializeField] private float _cyclesPerSecondAtFullSpeed = 7f;

        [SerializeField] private float _speedSmooth = 12f;

        [Tooltip("Сдвиг фазы между тремя мешами (градусы). По умолчанию 120° — волна вдоль тела.")]
        [SerializeField] private float _phaseStepBetweenSegmentsDegrees = 120f;

        private Transform[] _meshes;
        private Quaternion[] _baseLocalRotations;
        private float[] _phaseOffsetsRad;
        private Tween _cycleTween;
        private float _smoothedSpeed01;
        private float _cycle01;

        private void Awake()
        {
            if (_movement == null)
                _movement = GetComponent<SurfaceCrawlerMovement>();

            _meshes = new[] { _frontLegsMesh, _middleLegsMesh, _backLegsMesh };

            int active = 0;
            for (int i = 0; i < _meshes.Length; i++)
            {
                if (_meshes[i] != null)
                    active++;
            }

            if (_movement == null || active == 0)
                enabled = false;
            if (_movement == null || active == 0)
                return;

            _baseLocalRotations = new Quaternion[_meshes.Length];
            _phaseOffsetsRad = new float[_meshes.Length];
            // Offsets are i times the step, so the default 120° gives front, middle and back 0,
            // 2π/3 and 4π/3 rad. Null meshes still get an offset so indices stay aligned.
            float stepRad = _phaseStepBetweenSegmentsDegrees * Mathf.Deg2Rad;
            for (int i = 0; i < _meshes.Length; i++)
            {
                if (_meshes[i] != null)
                    _baseLocalRotations[i] = _meshes[i].localRotation;
                _phaseOffsetsRad[i] = i * stepRad;
            }
        }

        private void OnEnable()
        {
            if (_movement == null || _meshes == null)
                return;

            _cycle01 = 0f;
            _smoothedSpeed01 = 0f;

            // This is one cycle's length at full speed: 7 cycles per second gives about 0.143 s.
            // Rates at or below 0.01 fall back to 1 s.
            float baseDuration = _cyclesPerSecondAtFullSpeed > 0.01f
                ? 1f / _cyclesPerSecondAtFullSpeed
                : 1f;

            // The tween owns _cycle01. Restart looping wraps it from 1 back to 0 forever, and the
            // true flag in SetUpdate makes it ignore Time.timeScale.
            _cycleTween = DOTween.To(
                () => _cycle01,
                v => _cycle01 = v,
                1f,
                baseDuration)
                .SetLoops(-1, LoopType.Restart)
                .SetEase(Ease.Linear)
                .SetUpdate(UpdateType.Normal, true);
        }

        private void Update()
        {
            ApplyLegPoses();
        }

        private void OnDisable()
        {
            // Kill(false) stops the tween without completing it. OnEnable resets _cycle01 to 0
            // anyway.
            if (_cycleTween != null && _cycleTween.IsActive())
                _cycleTween.Kill(false);
            _cycleTween = null;

            ResetLegsToBase();
        }

        private void ApplyLegPoses()
        {
            if (_movement == null || _meshes == null)
                return;

            float maxSpeed = _movement.MoveSpeed;
            // A near-zero MoveSpeed yields 0 so it is never used as a divisor.
            float rawTarget = maxSpeed > 0.0001f
                ? Mathf.Clamp01(_movement.CurrentSpeed / maxSpeed)
                : 0f;

            float dt = Time.deltaTime;
            // Exponential smoothing that does not depend on frame rate: with _speedSmooth 12 and
            // dt 0.016 the blend factor is 1 - e^-0.192 ≈ 0.175. A zero dt is treated as 0.016.
            _smoothedSpeed01 = Mathf.Lerp(
                _smoothedSpeed01,
                rawTarget,
                1f - Mathf.Exp(-_speedSmooth * (dt > 0f ? dt : 0.016f)));

            if (_cycleTween != null && _cycleTween.IsActive())
                _cycleTween.timeScale = _smoothedSpeed01 > 0.02f ? _smoothedSpeed01 : 0f;

            float phase = _cycle01 * Mathf.PI * 2f;
            // Amplitude also scales with speed, so at half speed the default 11° swing peaks at
            // 5.5°.
            float amp = _maxSwingDegrees * _smoothedSpeed01;

            for (int i = 0; i < _meshes.Length; i++)
            {
                Transform mesh = _meshes[i];
                if (mesh == null)
                    continue;

                float local = phase + _phaseOffsetsRad[i];
                float bend = Mathf.Sin(local) * amp;

                // The bend is composed onto the cached rest rotation, not the current one, so the
                // rotations never accumulate from frame to frame.
                mesh.localRotation = _baseLocalRotations[i] * Quaternion.AngleAxis(bend, Vector3.forward);
            }

            // Near standstill the poses just written are replaced by the rest rotations, so the
            // legs settle exactly at rest.
            if (_smoothedSpeed01 < 0.01f)
                ResetLegsToBase();
        }

        private void ResetLegsToBase()
        {
            // Covers the case where Awake returned early and never built the arrays.
            if (_meshes == null || _baseLocalRotations == null)
                return;

            for (int i = 0; i < _meshes.Length; i++)
            {
                if (_meshes[i] != null)
                    _meshes[i].localRotation = _baseLocalRotations[i];
            }
        }
    }
}
