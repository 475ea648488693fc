/*
 * Places pooled objects chosen by a string pool key, either at a position, at a given SpawnPoint
 * or at a random one. Despawn and GetPool expose the IObjectPool side.
 */
using UnityEngine;

namespace Game.Spawn
{
    /// <summary>
    /// Сервис спавна объектов через пулы.
    /// </summary>
    public interface ISpawnService
    {
        void Initialize();

        GameObject Spawn(string poolKey, Vector3 position, Quaternion rotation);
        GameObject SpawnAtPoint(string poolKey, SpawnPoint spawnPoint);
        GameObject SpawnAtRandomPoint(string poolKey);

        void Despawn(GameObject obj);

        IObjectPool GetPool(string poolKey);
    }
}
