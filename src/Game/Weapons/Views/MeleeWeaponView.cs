/*
 * Melee weapon view: it checks its muzzle on Awake, finds or adds a MeleeWeaponSwayAnimator and
 * pushes its own sway settings into it. On StartVfx it pauses the sway, fires the animator trigger
 * and plays the attack particles. OnHitFrame forwards the hit moment as a signal.
 */
using UnityEngine;
using Zenject;

namespace Game.Weapons.Views
{
    public sealed class MeleeWeaponView : AWeapon
    {
        [SerializeField] private Transform muzzleTransform;
        [SerializeField] private Animator animator;
        [SerializeField] private string attackTrigger = "Attack";
        [SerializeField] private ParticleSystem attackVfx;
        [Header("Idle sway")]
        [SerializeField] private bool idleSwayEnabled = true;
        [SerializeField] private bool idleSwayUsePlayerState = true;
        [SerializeField] private Transform idleSwayRoot;
        [SerializeField] private float idleSwayPeriod = 4f; // sec
        [SerializeField] private float moveSwayPeriod = 1.3f; // sec
        [SerializeField, HideInInspector] private MeleeWeaponSwayAnimator swayAnimator;

        private int _attackTriggerHash;

        [Inject(Optional = true)] private Zenject.SignalBus _signalBus;

        public override Transform Muzzle => muzzleTransform;

        protected override void Awake()
        {
            base.Awake();

            if (muzzleTransform == null)
            {
                throw new System.NullReferenceException($"MuzzleTransform is null on {name}");
            }


            // A hash of 0 marks a missing trigger name, and StartVfx then skips the animator.
            _attackTriggerHash = !string.IsNullOrEmpty(attackTrigger) ? Animator.StringToHash(attackTrigger) : 0;


            if (idleSwayRoot == null)
            {
                idleSwayRoot = transform;
            }

            if (swayAnimator == null)
            {
                swayAnimator = GetComponent<MeleeWeaponSwayAnimator>();
            }

            if (swayAnimator == null)
            {
                swayAnimator = gameObject.AddComponent<MeleeWeaponSwayAnimator>();
            }


            // These five fields replace the animator's own serialized values for enabling, state
            // mode, root and both periods.
            swayAnimator.Configure(idleSwayEnabled, idleSwayUsePlayerState, idleSwayRoot, idleSwayPeriod, moveSwayPeriod);
        }

        public override void StartVfx()
        {
            // Pausing the sway first leaves the root at its current pose when the attack animation
            // begins.
            swayAnimator?.NotifyAttack();

            if (_attackTriggerHash != 0)
            {
                animator?.SetTrigger(_attackTriggerHash);
            }
            
            if (attackVfx)
            {
                attackVfx?.Play();
            }
        }

        public override void StopVfx()
        {
        }

        public void OnHitFrame()
        {
            // With no SignalBus injected, no signal is sent.
            _signalBus?.Fire(new Game.Weapons.Signals.MeleeHitFrameSignal(Uid));
        }
    }
}
