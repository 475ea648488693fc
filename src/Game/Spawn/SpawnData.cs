/*
 * ScriptableObject asset holding the settings for one pool: its key, prefab, initial size and
 * growth. It also sets how SpawnService places objects at scene spawn points, through a random
 * offset within a radius, random yaw, a ground raycast, an overlap check and an attempt count.
 * Values are exposed read-only through properties, except the spawn-point list, which is returned
 * as the live list. InitializeSpawnPoints replaces that list at runtime with every scene
 * SpawnPoint of the matching type. OnValidate clamps edited values and defaults an empty key to
 * the asset name.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Spawn
{
    /// <summary>
    /// ScriptableObject с конфигурацией для спавна объектов
    /// </summary>
    [CreateAssetMenu(fileName = "SpawnData", menuName = "Databases/Spawn/SpawnData")]
    public class SpawnData : ScriptableObject
    {
        /// <summary>
        /// The key is used as the dictionary key in SpawnService; OnValidate replaces an empty
        /// value with the asset name.
        /// </summary>
        [Header("Основные настройки пула")]
        [Tooltip("Уникальный идентификатор пула объектов")]
        [SerializeField] private string _poolKey;

        [Tooltip("Префаб для спавна (asset, не объект на сцене)")]
        [SerializeField] private GameObject _prefab;

        /// <summary>
        /// Number of instances created up front; with CanGrow off it is also the most that can be
        /// active at once.
        /// </summary>
        [SerializeField, Min(1)] private int _poolSize = 10;

        [Tooltip("Если true, пул будет создавать новые объекты при нехватке")]
        [SerializeField] private bool _canGrow = true;

        [Header("Точки спавна")]
        [Tooltip("Тип точек спавна для автоматического поиска на сцене")]
        [SerializeField] private ESpawnPointType _spawnPointType;

        /// <summary>
        /// Serialized, but InitializeSpawnPoints clears and refills it, so entries set in the
        /// inspector are discarded at startup.
        /// </summary>
        [Tooltip("Список точек в сцене, где будут появляться объекты. Заполняется автоматически при запуске игры/инициализации.")]
        [SerializeField] private List<SpawnPoint> _spawnPoints = new List<SpawnPoint>();

        /// <summary>
        /// SpawnAtRandomPoint skips marked points until the object occupying them is despawned.
        /// </summary>
        [Tooltip("Если true, точка будет помечена занятой пока объект не вернётся в пул")]
        [SerializeField] private bool _occupySpawnPoint = true;

        [Header("Случайный спавн в радиусе")]
        [Tooltip("Если true, объекты будут появляться в случайных точках вокруг SpawnPoint")]
        [SerializeField] private bool _spawnInRadius = false;

        /// <summary>
        /// A value of 0 makes SpawnService use the exact point even with radius spawning on.
        /// </summary>
        [SerializeField, Min(0)] private float _spawnRadius = 2f;

        [Tooltip("Объекты будут вращаться случайным образом вокруг оси Y")]
        [SerializeField] private bool _randomRotation = true;

        [Header("Проверка высоты поверхности")]
        [Tooltip("Использовать Raycast для установки правильной высоты (предотвращает проваливание)")]
        [SerializeField] private bool _checkTerrainHeight = true;

        /// <summary>
        /// Height above the candidate position where the downward ground ray starts, so ground
        /// lying above the point is also found.
        /// </summary>
        [SerializeField, Min(0)] private float _raycastStartOffset = 10f;

        [SerializeField, Min(0.1f)] private float _raycastDistance = 50f;

        /// <summary>
        /// Not clamped, so negative values are kept as entered.
        /// </summary>
        [Tooltip("Объект будет приподнят над поверхностью на это расстояние. Отрицательное значение = притопить объект")]
        [SerializeField] private float _groundOffset = 0.1f;

        [Header("Проверка коллизий")]
        [Tooltip("Проверять наличие других объектов перед спавном (предотвращает наложение)")]
        [SerializeField] private bool _checkCollisions = true;

        /// <summary>
        /// Radius of the overlap sphere tested at each candidate position.
        /// </summary>
        [SerializeField, Min(0.1f)] private float _collisionCheckRadius = 0.5f;

        [Tooltip("Количество попыток найти свободное место перед спавном")]
        [SerializeField, Min(1)] private int _maxSpawnAttempts = 10;

        [Header("Автоматический спавн")]
        [Tooltip("Объекты будут автоматически появляться через заданные интервалы времени")]
        [SerializeField] private bool _autoSpawn;

        [SerializeField, Min(0)] private float _spawnInterval = 5f;

        /// <summary>
        /// Not clamped by OnValidate, so values below -1 stay as entered.
        /// </summary>
        [Tooltip("Максимальное количество одновременно активных объектов. -1 = без ограничений")]
        [SerializeField] private int _maxActiveObjects = -1;

        [Tooltip("Если false, точки будут использоваться последовательно")]
        [SerializeField] private bool _useRandomSpawnPoint = true;

        // Properties
        public string PoolKey => _poolKey;
        public GameObject Prefab => _prefab;
        public int PoolSize => _poolSize;
        public bool CanGrow => _canGrow;
        public ESpawnPointType SpawnPointType => _spawnPointType;
        /// <summary>
        /// Returns the live list, so callers see and can modify the same instance that
        /// InitializeSpawnPoints fills.
        /// </summary>
        public List<SpawnPoint> SpawnPoints => _spawnPoints;

        /// <summary>
        /// Инициализирует список точек спавна, находя их в сцене по типу (вызывается при старте).
        /// </summary>
        public void InitializeSpawnPoints()
        {
            // Cleared first so repeated calls do not accumulate duplicates.
            _spawnPoints.Clear();
            // The true argument also includes SpawnPoints on inactive GameObjects.
            var allPoints = FindObjectsOfType<SpawnPoint>(true);
            foreach (var p in allPoints)
            {
                // Keeps only points whose type equals this config's type.
                if (p != null && p.PointType == _spawnPointType)
                {
                    _spawnPoints.Add(p);
                }
            }
            if (_spawnPoints.Count == 0)
            {
                Debug.LogWarning($"[SpawnData] Не найдено точек спавна типа '{_spawnPointType}' на сцене для '{this.name}'");
            }
            else
            {
                Debug.Log($"[SpawnData] Найдено {_spawnPoints.Count} точек спавна типа '{_spawnPointType}' для '{this.name}'");
            }
        }
        public bool OccupySpawnPoint => _occupySpawnPoint;
        public bool SpawnInRadius => _spawnInRadius;
        public float SpawnRadius => _spawnRadius;
        public bool RandomRotation => _randomRotation;
        public bool CheckTerrainHeight => _checkTerrainHeight;
        public float RaycastStartOffset => _raycastStartOffset;
        public float RaycastDistance => _raycastDistance;
        public float GroundOffset => _groundOffset;
        public bool CheckCollisions => _checkCollisions;
        public float CollisionCheckRadius => _collisionCheckRadius;
        public int MaxSpawnAttempts => _maxSpawnAttempts;
        public bool AutoSpawn => _autoSpawn;
        public float SpawnInterval => _spawnInterval;
        public int MaxActiveObjects => _maxActiveObjects;
        public bool UseRandomSpawnPoint => _useRandomSpawnPoint;

        /// <summary>
        /// Runs in the editor when the asset is loaded or edited and repeats the Min limits in
        /// code; for example, a pool size of 0 becomes 1 and a raycast distance of 0 becomes 0.1.
        /// </summary>
        private void OnValidate()
        {
            // An empty key falls back to the asset name, so each asset still has a usable key.
            if (string.IsNullOrEmpty(_poolKey))
            {
                _poolKey = name;
            }

            if (_poolSize < 1)
            {
                _poolSize = 1;
            }

            if (_spawnInterval < 0)
            {
                _spawnInterval = 0;
            }

            if (_spawnRadius < 0)
            {
                _spawnRadius = 0;
            }

            if (_raycastStartOffset < 0)
            {
                _raycastStartOffset = 0;
            }

            if (_raycastDistance < 0.1f)
            {
                _raycastDistance = 0.1f;
            }

            if (_collisionCheckRadius < 0.1f)
            {
                _collisionCheckRadius = 0.1f;
            }

            if (_maxSpawnAttempts < 1)
            {
                _maxSpawnAttempts = 1;
            }
        }
    }
}
