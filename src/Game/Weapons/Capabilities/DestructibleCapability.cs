/*
 * Tracks hit points for a scene object and subtracts damage in ApplyDamage. Hits that do not kill
 * play a short DOTween position punch, and OnDestroyed runs once health reaches zero. The base
 * OnDestroyed records scene-placed placeables as removed through the optional persistence service,
 * then deactivates the GameObject; subclasses can override both it and Awake. Awake fills in
 * defaults for the feedback target and the PlaceableView, and OnDisable kills any tween still
 * running on that target.
 */
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;
using DG.Tweening;
using Game.Placeables;

namespace Game.Weapons.Capabilities
{
    public class DestructibleCapability : MonoBehaviour
    {
        /// <summary>
        /// The punch lasts 0.12 s; vibrato and elasticity are passed straight to DOPunchPosition.
        /// </summary>
        private const float HitFeedbackDuration = 0.12f;
        private const int HitFeedbackVibrato = 10;
        private const float HitFeedbackElasticity = 0.8f;

        /// <summary>
        /// This is the Transform the punch moves; when it is left unassigned, Awake uses this
        /// object's own transform.
        /// </summary>
        [SerializeField] private Transform hitFeedbackTarget;
        [Header("Hit feedback")]
        [SerializeField] private bool hitFeedbackEnabled = true;
        /// <summary>
        /// Default punch offset. When a hit direction is known, its XZ length (sqrt(0.05² + 0.05²)
        /// ≈ 0.071) becomes the horizontal strength.
        /// </summary>
        private readonly Vector3 _hitFeedbackPunch = new Vector3(0.05f, 0.02f, 0.05f);

        /// <summary>
        /// FormerlySerializedAs keeps values that were serialized under the capitalised field
        /// names.
        /// </summary>
        [FormerlySerializedAs("MaxHp")]
        public float maxHp = 100;
        [FormerlySerializedAs("CurrentHp")]
        public float currentHp = 100;

        [Header("Persistence (optional)")]
        [SerializeField] private PlaceableView placeableView;
        /// <summary>
        /// Optional injection leaves this null when no binding exists, and OnDestroyed then skips
        /// persistence.
        /// </summary>
        [InjectOptional] private PlaceablesPersistenceService _placeablesPersistenceService;

        protected virtual void Awake()
        {
            if (hitFeedbackTarget == null)
            {
                hitFeedbackTarget = transform;
            }

            if (placeableView == null)
            {
                // GetComponentInParent searches this object and its ancestors, so a capability on
                // a child of the placeable still finds it.
                placeableView = GetComponentInParent<PlaceableView>();
            }
        }

        protected virtual void OnDisable()
        {
            if (hitFeedbackTarget != null)
            {
                // Kills tweens whose target is the feedback transform, ending any punch still in
                // progress.
                DOTween.Kill(hitFeedbackTarget);
            }
        }

        public bool ApplyDamage(float amount)
        {
            // Vector3.zero means "no source", so PlayHitFeedback keeps the fixed default offset.
            return ApplyDamage(amount, Vector3.zero);
        }

        public bool ApplyDamage(float amount, Vector3 hitFromWorldPos)
        {
            // Feedback plays only for a positive hit that leaves health above zero. For example,
            // 30 hp taking 30 skips the punch and goes straight to destruction.
            if (amount > 0 && currentHp - amount > 0)
                PlayHitFeedback(hitFromWorldPos);
            // A negative amount raises currentHp, and nothing here caps it at maxHp.
            currentHp -= amount;
            // This runs on every call that finds health at or below zero. A later call on an
            // object already at 0 hp, even with 0 damage, therefore calls OnDestroyed again and
            // returns true.
            if (currentHp <= 0)
            {
                currentHp = 0;
                OnDestroyed();
                return true;
            }
            return false;
        }

        protected virtual void OnDestroyed()
        {
            // Only scene-placed placeables are marked removed, keyed by their PersistentId.
            if (_placeablesPersistenceService != null && placeableView != null && placeableView.IsScenePlaced)
                _placeablesPersistenceService.MarkSceneRemoved(placeableView.PersistentId);

            gameObject.SetActive(false);
        }

        private void PlayHitFeedback(Vector3 hitFromWorldPos)
        {
            if (!hitFeedbackEnabled || hitFeedbackTarget == null)
            {
                return;
            }

            var punch = _hitFeedbackPunch;

            // Push away from the source of the damage (attacker position), not from the gatherable's center.
            if (hitFromWorldPos != Vector3.zero)
            {
                // The direction is flattened to the horizontal plane. Distances under 0.01 units
                // (sqrMagnitude 0.0001) keep the default punch so a near-zero vector is not
                // normalised.
                var dir = hitFeedbackTarget.position - hitFromWorldPos;
                dir.y = 0f;
                if (dir.sqrMagnitude > 0.0001f)
                {
                    dir.Normalize();
                    var magnitude = new Vector2(_hitFeedbackPunch.x, _hitFeedbackPunch.z).magnitude;
                    // Example: with the attacker directly on the target's -X side, dir is (1,0,0)
                    // and the punch is about (0.071, 0.02, 0).
                    punch = new Vector3(dir.x * magnitude, _hitFeedbackPunch.y, dir.z * magnitude);
                }
            }

            // Killing first restarts the punch instead of running two punch tweens on the same
            // transform.
            DOTween.Kill(hitFeedbackTarget);
            // KillOnDisable links the tween to this GameObject, so the SetActive(false) on
            // destruction stops it.
            hitFeedbackTarget.DOPunchPosition(punch, HitFeedbackDuration, HitFeedbackVibrato, HitFeedbackElasticity, false)
                .SetLink(gameObject, LinkBehaviour.KillOnDisable);
        }
    }
}
