using UnityEngine;
using Zenject;

namespace Game.Spawn
{
    /// <summary>
    /// Базовый компонент для объектов, которыми управляет пулинг
    /// Добавьте этот компонент на префабы, которые будут спавниться из пула
    /// </summary>
    public class PoolableObject : MonoBehaviour, IPoolable
    {
        /// <summary>
        /// A value of zero or less disables the automatic return.
        /// </summary>
        [SerializeField]
        private float _lifetime;

        /// <summary>
        /// Filled only when created through the DiContainer; ReturnToPool does nothing when it is
        /// null.
        /// </summary>
        [Inject]
        private ISpawnService _spawnService;

        private float _spawnTime;
        private bool _hasLifetime;

        public float Lifetime
        {
            get => _lifetime;
            set => _lifetime = value;
        }

        /// <summary>
        /// Lifetime is measured in scaled time, so it pauses when Time.timeScale is 0.
        /// </summary>
        protected virtual void Update()
        {
            // Автоматический возврат в пул по истечении времени жизни
            if (_hasLifetime && Time.time >= _spawnTime + _lifetime)
            {
                ReturnToPool();
            }
        }

        /// <summary>
        /// Вызывается при спавне из пула
        /// </summary>
        public virtual void OnSpawn()
        {
            _spawnTime = Time.time;
            // Read once at spawn, so changing Lifetime later only applies from the next spawn.
            _hasLifetime = _lifetime > 0;
        }

        /// <summary>
        /// Вызывается при возврате в пул
        /// </summary>
        public virtual void OnDespawn()
        {
            // Cleared so a disabled object cannot trigger a second return.
            _hasLifetime = false;
        }

        /// <summary>
        /// Возвращает объект в пул
        /// </summary>
        public void ReturnToPool()
        {
            _spawnService?.Despawn(gameObject);
        }
    }
}
