/*
 * Spawns pooled objects automatically, on a timer, for every spawn config that has AutoSpawn set.
 * Each frame, Tick walks the configs in list order. A config spawns one object once its due time
 * has passed, if the pool's active count is below the cap and a spawn point can be found. A point
 * is chosen either in round-robin order or at random, and with OccupySpawnPoint set, occupied
 * points are skipped. The constructor seeds two dictionaries keyed by PoolKey, and every later
 * lookup depends on them. The due time moves only after a successful spawn, so a spawn that fails
 * for any reason is tried again on the next frame.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenject;

namespace Game.Spawn
{
    public class AutoSpawnController : ITickable
    {
        private readonly ISpawnService _spawnService;
        private readonly List<SpawnData> _configs;
        /// <summary>
        /// Next allowed spawn time per PoolKey, in Time.time seconds. Entries exist only for
        /// configs that had AutoSpawn set at construction; configs that share a PoolKey share one
        /// entry.
        /// </summary>
        private readonly Dictionary<string, float> _nextSpawnTimes = new();
        /// <summary>
        /// Last index handed out by sequential selection, per PoolKey. The starting value of -1
        /// makes the first scan begin at index 0.
        /// </summary>
        private readonly Dictionary<string, int> _lastUsedPointIndex = new();

        public AutoSpawnController(
            ISpawnService spawnService,
            List<SpawnData> configs)
        {
            _spawnService = spawnService;
            _configs = configs;

            // Seeding here means the first spawn for each config waits one full SpawnInterval
            // after construction.
            InitializeTimers();
        }

        /// <summary>
        /// Инициализирует таймеры для всех авто-спавнов
        /// </summary>
        private void InitializeTimers()
        {
            foreach (var config in _configs)
            {
                if (config != null && config.AutoSpawn)
                {
                    // Example: Time.time 2.0 and SpawnInterval 5 give a first spawn at 7.0. A
                    // later config with the same PoolKey overwrites this value.
                    _nextSpawnTimes[config.PoolKey] = Time.time + config.SpawnInterval;
                    _lastUsedPointIndex[config.PoolKey] = -1; // -1 означает, что ни одна точка не использовалась
                }
            }
        }

        public void Tick()
        {
            foreach (var data in _configs)
            {
                if (data != null && data.AutoSpawn)
                {
                    ProcessAutoSpawn(data);
                }
            }
        }

        private void ProcessAutoSpawn(SpawnData data)
        {
            // Needs an entry seeded in the constructor; a PoolKey that was not seeded there makes
            // this indexer throw.
            if (Time.time < _nextSpawnTimes[data.PoolKey])
                return;

            var pool = _spawnService.GetPool(data.PoolKey);
            if (pool == null)
                return;

            // A MaxActiveObjects of zero or less means no cap. With a cap of 3 and 3 objects
            // active, the config waits without its timer moving.
            if (data.MaxActiveObjects > 0 && pool.ActiveCount >= data.MaxActiveObjects)
                return;

            if (data.SpawnPoints == null || data.SpawnPoints.Count == 0)
            {
                Debug.LogWarning($"[AutoSpawnController] У конфигурации '{data.PoolKey}' нет точек спавна!");
                return;
            }

            // A null point means that every point was null or occupied.
            var spawnPoint = GetNextSpawnPoint(data);
            if (spawnPoint == null)
            {
                Debug.LogWarning($"[AutoSpawnController] Не удалось найти свободную точку спавна для '{data.PoolKey}'");
                return;
            }

            var spawnedObject = _spawnService.SpawnAtPoint(data.PoolKey, spawnPoint);
            // A null result leaves the due time in the past, so the spawn is tried again next
            // frame.
            if (spawnedObject != null)
            {
                // The next spawn is counted from now, not from the previous due time, so a late
                // frame pushes back every later spawn.
                _nextSpawnTimes[data.PoolKey] = Time.time + data.SpawnInterval;
            }
        }

        /// <summary>
        /// Получает следующую точку спавна
        /// </summary>
        private SpawnPoint GetNextSpawnPoint(SpawnData data)
        {
            // Only sequential mode reads and updates the per-key last index; random mode leaves it
            // alone.
            if (!data.UseRandomSpawnPoint)
            {
                return GetSequentialSpawnPoint(data);
            }

            return GetRandomSpawnPoint(data);
        }

        /// <summary>
        /// Получает случайную точку спавна (используется всегда, когда UseRandomSpawnPoint = true)
        /// </summary>
        private SpawnPoint GetRandomSpawnPoint(SpawnData data)
        {
            // Without occupancy, any non-null point qualifies. Random.Range with int arguments
            // excludes its upper bound, so the pick falls in 0..Count-1.
            if (!data.OccupySpawnPoint)
            {
                var availablePoints = data.SpawnPoints.Where(p => p != null).ToList();
                if (availablePoints.Count == 0)
                    return null;
                return availablePoints[Random.Range(0, availablePoints.Count)];
            }

            // With occupancy, only unoccupied points qualify, and the result is null when all of
            // them are taken.
            var freePoints = data.SpawnPoints.Where(p => p != null && !p.IsOccupied).ToList();
            if (freePoints.Count == 0)
                return null;
            return freePoints[Random.Range(0, freePoints.Count)];
        }

        /// <summary>
        /// Получает следующую точку спавна по порядку
        /// </summary>
        private SpawnPoint GetSequentialSpawnPoint(SpawnData data)
        {
            int lastIndex = _lastUsedPointIndex[data.PoolKey];
            int startIndex = lastIndex;
            int count = data.SpawnPoints.Count;

            // Ищем следующую доступную точку начиная со следующего индекса
            for (int i = 0; i < count; i++)
            {
                // Wrap-around scan that examines each index once. With count 4 and lastIndex 2 it
                // checks 3, 0, 1, 2; with lastIndex -1 it starts at 0.
                int nextIndex = (startIndex + 1 + i) % count;
                var point = data.SpawnPoints[nextIndex];

                if (point == null)
                    continue;

                // Both branches record the chosen index; the only difference is that occupied
                // points are skipped here.
                if (data.OccupySpawnPoint)
                {
                    if (point.IsOccupied)
                        continue;
                    _lastUsedPointIndex[data.PoolKey] = nextIndex;
                    return point;
                }
                else
                {
                    _lastUsedPointIndex[data.PoolKey] = nextIndex;
                    return point;
                }
            }

            // Every point was null or occupied, and the stored index stays unchanged.
            return null;
        }
    }
}
