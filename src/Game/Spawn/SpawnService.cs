/*
 * Owns one ObjectPool per SpawnData config and routes spawn and despawn requests to it by pool
 * key. Initialize must run before any spawn call: it builds the pools under a persistent container
 * and fills each config's spawn-point list from the scene. Spawn takes an exact pose. SpawnAtPoint
 * derives the pose from a SpawnPoint and the config's radius, ground-height and overlap settings,
 * and SpawnAtRandomPoint picks a point first. Two dictionaries record which pool and which point
 * each live object came from, so Despawn can free the point and return the object to the right
 * pool.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Game.Spawn
{
    /// <summary>
    /// Сервис для управления спавнингом объектов из пулов
    /// </summary>
    public class SpawnService : ISpawnService
    {
        private readonly List<SpawnData> _configs;
        private readonly Dictionary<string, IObjectPool> _pools = new();
        /// <summary>
        /// Filled by Spawn for every object it hands out; Despawn refuses objects missing from it.
        /// </summary>
        private readonly Dictionary<GameObject, string> _objectToPoolKey = new();
        /// <summary>
        /// Holds only objects spawned with OccupySpawnPoint set; Despawn uses it to clear the
        /// point's occupied flag.
        /// </summary>
        private readonly Dictionary<GameObject, SpawnPoint> _objectToSpawnPoint = new();
        private readonly DiContainer _container;
        /// <summary>
        /// Created in Initialize and null until then.
        /// </summary>
        private Transform _poolsContainer;

        public SpawnService(List<SpawnData> configs, DiContainer container)
        {
            _configs = configs;
            _container = container;
        }

        /// <summary>
        /// Инициализация всех пулов
        /// </summary>
        public void Initialize()
        {
            _poolsContainer = new GameObject("[Pools Container]").transform;
            // Kept across scene loads, so inactive objects parked under the pool containers
            // survive scene changes.
            Object.DontDestroyOnLoad(_poolsContainer.gameObject);

            foreach (var config in _configs)
            {
                // Configs without a prefab get no pool, so later spawn calls with their key fail
                // with a not-found error.
                if (config == null || config.Prefab == null)
                {
                    Debug.LogWarning($"[SpawnService] Конфигурация или префаб равны null, пропускаем");
                    continue;
                }

                // With duplicate keys, the first config in the list wins and later ones are
                // skipped.
                if (_pools.ContainsKey(config.PoolKey))
                {
                    Debug.LogWarning($"[SpawnService] Пул с ключом '{config.PoolKey}' уже существует!");
                    continue;
                }

                // Spawn points are searched per config, so each config rescans the scene.
                config.InitializeSpawnPoints();

                var poolContainer = new GameObject($"[Pool] {config.PoolKey}").transform;
                poolContainer.SetParent(_poolsContainer);

                var pool = new ObjectPool(config, poolContainer, _container);
                // The pool is filled before registration, so its PoolSize instances already exist
                // once this returns.
                pool.Initialize();
                _pools.Add(config.PoolKey, pool);

                Debug.Log($"[SpawnService] Создан пул '{config.PoolKey}' с {config.PoolSize} объектами");
            }
        }

        public GameObject Spawn(string poolKey, Vector3 position, Quaternion rotation)
        {
            if (!_pools.TryGetValue(poolKey, out var pool))
            {
                Debug.LogError($"[SpawnService] Пул с ключом '{poolKey}' не найден!");
                return null;
            }

            // May return null when the pool is empty and CanGrow is off, and nothing is recorded
            // in that case.
            var obj = pool.Get(position, rotation);
            if (obj != null)
            {
                // Uses the indexer rather than Add, so a reused instance overwrites its earlier
                // entry.
                _objectToPoolKey[obj] = poolKey;
            }

            return obj;
        }

        /// <summary>
        /// Спавнит объект в конкретной точке спавна (SpawnPoint)
        /// Учитывает настройки SpawnData: проверку высоты, радиус спавна, коллизии
        /// </summary>
        public GameObject SpawnAtPoint(string poolKey, SpawnPoint spawnPoint)
        {
            if (spawnPoint == null)
            {
                Debug.LogWarning($"[SpawnService] Точка спавна равна null!");
                return null;
            }

            // Searches the raw config list rather than _pools, so a config whose pool was not
            // created passes here and the failure surfaces in Spawn.
            var config = _configs.FirstOrDefault(c => c != null && c.PoolKey == poolKey);
            if (config == null)
            {
                Debug.LogError($"[SpawnService] Конфигурация с ключом '{poolKey}' не найдена!");
                return null;
            }

            // Получаем координаты с учётом всех настроек SpawnData
            Vector3 position = GetSpawnPosition(spawnPoint, config);
            // Pose is computed before the pool is asked, so the random offset and raycasts run
            // even if Spawn then returns null.
            Quaternion rotation = GetSpawnRotation(spawnPoint, config);

            // Спавним объект в подготовленной позиции
            var obj = Spawn(poolKey, position, rotation);
            
            // The point's current occupied flag is not checked here; only SpawnAtRandomPoint
            // filters out busy points.
            if (obj != null && config.OccupySpawnPoint)
            {
                spawnPoint.SetOccupied(true);
                // Remembered so Despawn can clear the flag; with OccupySpawnPoint off, points are
                // never marked.
                _objectToSpawnPoint[obj] = spawnPoint;
            }
            return obj;
        }

        /// <summary>
        /// Спавнит объект в случайной свободной точке спавна
        /// </summary>
        public GameObject SpawnAtRandomPoint(string poolKey)
        {
            var config = _configs.FirstOrDefault(c => c != null && c.PoolKey == poolKey);
            if (config == null)
            {
                Debug.LogError($"[SpawnService] Конфигурация с ключом '{poolKey}' не найдена!");
                return null;
            }

            if (config.SpawnPoints == null || config.SpawnPoints.Count == 0)
            {
                Debug.LogWarning($"[SpawnService] У конфигурации '{poolKey}' нет точек спавна!");
                return null;
            }

            // Фильтруем точки: если OccupySpawnPoint включен, берём только свободные
            List<SpawnPoint> availablePoints;
            if (config.OccupySpawnPoint)
            {
                // With occupation on, busy points are skipped, so once every point holds a live
                // object this path returns null with a warning.
                availablePoints = config.SpawnPoints.Where(p => p != null && !p.IsOccupied).ToList();
            }
            else
            {
                // Without occupation a point may be reused any number of times; only null or
                // destroyed entries are dropped.
                availablePoints = config.SpawnPoints.Where(p => p != null).ToList();
            }

            if (availablePoints.Count == 0)
            {
                Debug.LogWarning($"[SpawnService] Нет доступных точек спавна для '{poolKey}'!");
                return null;
            }

            // Integer Random.Range excludes the upper bound; for example, with 4 points the index
            // is 0 to 3.
            var spawnPoint = availablePoints[UnityEngine.Random.Range(0, availablePoints.Count)];
            // SpawnAtPoint repeats the config lookup and applies the radius, height and collision
            // rules to the chosen point.
            return SpawnAtPoint(poolKey, spawnPoint);
        }

        public void Despawn(GameObject obj)
        {
            if (obj == null)
            {
                Debug.LogWarning($"[SpawnService] Попытка деспавнить null объект!");
                return;
            }

            // Objects taken by calling Get directly on a pool are unknown here and are left alone.
            if (!_objectToPoolKey.TryGetValue(obj, out var poolKey))
            {
                Debug.LogWarning($"[SpawnService] Объект {obj.name} не был заспавнен через SpawnService!");
                return;
            }

            // Освобождаем точку спавна
            if (_objectToSpawnPoint.TryGetValue(obj, out var spawnPoint))
            {
                // The point is released before the pool lookup below, so it is freed even if no
                // pool matches the key.
                spawnPoint.SetOccupied(false);
                _objectToSpawnPoint.Remove(obj);
            }

            if (_pools.TryGetValue(poolKey, out var pool))
            {
                pool.Return(obj);
                // The key mapping is dropped only after a successful pool lookup.
                _objectToPoolKey.Remove(obj);
            }
        }

        public IObjectPool GetPool(string poolKey)
        {
            // Returns null for unknown keys without logging.
            _pools.TryGetValue(poolKey, out var pool);
            return pool;
        }

        /// <summary>
        /// Получает позицию спавна с учётом всех настроек SpawnData и SpawnPoint
        /// </summary>
        private Vector3 GetSpawnPosition(SpawnPoint spawnPoint, SpawnData config)
        {
            Vector3 basePosition = spawnPoint.GetPosition();

            // Если не используем случайный спавн в радиусе
            if (!config.SpawnInRadius || config.SpawnRadius <= 0f)
            {
                // Exact-point path, used when radius spawning is off or the radius is 0: the
                // position is kept even if occupied, and the overlap test below only warns.
                Vector3 position = config.CheckTerrainHeight ? AdjustHeightToTerrain(basePosition, config) : basePosition;
                if (config.CheckCollisions && !IsPositionValid(position, config))
                {
                    Debug.LogWarning($"[SpawnService] Точка спавна {basePosition} занята! Спавн может наложиться на другие объекты.");
                }
                return position;
            }

            // Попытки найти свободное место в радиусе
            for (int attempt = 0; attempt < config.MaxSpawnAttempts; attempt++)
            {
                // Генерируем случайную позицию в радиусе
                Vector2 randomCircle = Random.insideUnitCircle * config.SpawnRadius;
                // insideUnitCircle gives a point in the unit disc, mapped onto the XZ plane; for
                // example, radius 2 and (0.5, -0.3) give an offset of (1, 0, -0.6).
                Vector3 offset = new Vector3(randomCircle.x, 0f, randomCircle.y);
                Vector3 candidatePosition = basePosition + offset;

                // Проверяем высоту если нужно
                if (config.CheckTerrainHeight)
                {
                    // Height is corrected before the overlap test so the sphere is checked where
                    // the object would actually stand.
                    candidatePosition = AdjustHeightToTerrain(candidatePosition, config);
                }

                // Проверяем коллизии
                if (!config.CheckCollisions || IsPositionValid(candidatePosition, config))
                {
                    return candidatePosition;
                }

                // Последняя попытка - спавним даже если есть коллизия
                if (attempt >= config.MaxSpawnAttempts - 1)
                {
                    // On the final attempt the last candidate is used despite overlaps; for
                    // example, with MaxSpawnAttempts 10 this happens at attempt index 9.
                    Debug.LogWarning($"[SpawnService] Не удалось найти свободное место за {config.MaxSpawnAttempts} попыток. Спавним в последней проверенной позиции.");
                    return candidatePosition;
                }
            }

            // Фолбэк - спавним в базовой позиции
            return basePosition;
        }

        /// <summary>
        /// Получает ротацию спавна (с случайным поворотом вокруг Y, если нужно)
        /// </summary>
        private Quaternion GetSpawnRotation(SpawnPoint spawnPoint, SpawnData config)
        {
            Quaternion baseRotation = spawnPoint.GetRotation();

            // Если используем случайный спавн в радиусе и нужен случайный поворот
            if (config.SpawnInRadius && config.RandomRotation)
            {
                float randomYRotation = Random.Range(0f, 360f);
                // Keeps the point's X and Z Euler angles and replaces only yaw with a value from 0
                // to 360 degrees; SpawnRadius is not consulted, so this also applies when the
                // radius is 0.
                return Quaternion.Euler(baseRotation.eulerAngles.x, randomYRotation, baseRotation.eulerAngles.z);
            }

            return baseRotation;
        }

        /// <summary>
        /// Проверяет, есть ли препятствия в радиусе позиции спавна
        /// </summary>
        private bool IsPositionValid(Vector3 position, SpawnData config)
        {
            // CheckSphere is a quick early exit; colliders are fetched and inspected only when
            // something overlaps, and both queries ignore trigger colliders.
            if (Physics.CheckSphere(position, config.CollisionCheckRadius, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore))
            {
                // Проверяем какие коллизии есть и игнорируем terrain
                var colliders = Physics.OverlapSphere(position, config.CollisionCheckRadius, Physics.DefaultRaycastLayers, QueryTriggerInteraction.Ignore);
                foreach (var col in colliders)
                {
                    // Игнорируем terrain и статические объекты
                    if (!col.gameObject.isStatic && col.gameObject.layer != LayerMask.NameToLayer("Terrain"))
                    {
                        // Static objects and colliders on the layer named Terrain do not count as
                        // obstacles; the first other collider makes the position invalid.
                        return false; // Есть препятствие
                    }
                }
            }
            return true; // Свободно
        }

        /// <summary>
        /// Корректирует Y координату позиции с помощью Raycast т поверхности
        /// </summary>
        private Vector3 AdjustHeightToTerrain(Vector3 position, SpawnData config)
        {
            // For example, y 3, offset 10 and distance 50 scan from y 13 down to y -37; a hit at y
            // 1.2 with GroundOffset 0.1 yields y 1.3.
            Vector3 rayStart = position + Vector3.up * config.RaycastStartOffset;
            
            if (Physics.Raycast(rayStart, Vector3.down, out RaycastHit hit, config.RaycastDistance))
            {
                // Ставим объект на найденную поверхность с учётом offset
                Vector3 adjustedPosition = position;
                // Only Y changes, so X and Z stay at the requested position.
                adjustedPosition.y = hit.point.y + config.GroundOffset;
                return adjustedPosition;
            }

            // Если не нашли поверхность, возвращаем исходную позицию
            return position;
        }

    }
}
