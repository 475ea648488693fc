using UnityEngine;
using Zenject;
using Cysharp.Threading.Tasks;
using Game.Managers.ResourceManager;
using Game.Characters.Interfaces;
using DG.Tweening;

namespace Game.Weapons.Capabilities
{
    public sealed class NpcMeleeTargetCapability : DestructibleCapability
    {
        [SerializeField] private bool disableOnDeath = true;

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
        /// Skips persistence on death; with disableOnDeath off the NPC stays active at zero health.
        /// </summary>
        protected override void OnDestroyed()
        {
            if (disableOnDeath)
                gameObject.SetActive(false);
        }
    }
}
