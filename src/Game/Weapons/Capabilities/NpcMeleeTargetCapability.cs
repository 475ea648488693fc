using UnityEngine;
using Zenject;
using Cysharp.Threading.Tasks;
using Game.Characters.Interfaces;
using DG.Tweening;
using Game.Characters;
using Game.Quests.Signals;

namespace Game.Weapons.Capabilities
{
    public sealed class NpcMeleeTargetCapability : DestructibleCapability
    {
        [SerializeField] private bool disableOnDeath = true;
        [Inject] private SignalBus _signalBus;

        /// <summary>
        /// Hides the base Awake rather than overriding it, so hit target and placeable lookup are
        /// not set; a zero starting health is reset to maxHp.
        /// </summary>
        private void Awake()
        {
            if (currentHp <= 0)
                currentHp = maxHp;
        }

        public bool ApplyHit(float damage)
        {
            // Every hit deals at least 1 damage, e.g. 0.3 becomes 1.
            return ApplyDamage(Mathf.Max(1f, damage));
        }

        /// <summary>
        /// Skips persistence on death and counts the kill for Kill objectives; with disableOnDeath
        /// off the NPC stays active at zero health.
        /// </summary>
        protected override void OnDestroyed()
        {
            _signalBus.Fire(new MonsterKilledSignal(GetComponent<ACharacterView>().Uid));
            if (disableOnDeath)
                gameObject.SetActive(false);
        }
    }
}
