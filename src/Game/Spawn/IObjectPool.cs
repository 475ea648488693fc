using UnityEngine;

namespace Game.Spawn
{
    /// <summary>
    /// Интерфейс для объектного пула.
    /// Управляет переиспользованием объектов для оптимизации производительности.
    /// </summary>
    public interface IObjectPool
    {
        /// <summary>
        /// Получает объект из пула или создает новый если пул пуст.
        /// </summary>
        /// <param name="position">Позиция спавна</param>
        /// <param name="rotation">Поворот</param>
        /// <returns>GameObject из пула</returns>
        GameObject Get(Vector3 position, Quaternion rotation);

        /// <summary>
        /// Возвращает объект в пул для последующего переиспользования.
        /// </summary>
        /// <param name="obj">Объект для возврата</param>
        void Return(GameObject obj);

        /// <summary>
        /// Возвращает все активные объекты из пула.
        /// </summary>
        void ReturnAll();

        /// <summary>
        /// Количество доступных объектов в пуле.
        /// </summary>
        int AvailableCount { get; }

        /// <summary>
        /// Количество активных (спавненных) объектов в пуле.
        /// </summary>
        int ActiveCount { get; }

        /// <summary>
        /// Ключ пула (например, PoolKeys.Villagers).
        /// </summary>
        string PoolKey { get; }
    }
}
