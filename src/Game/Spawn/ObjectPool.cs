/*
 * Keeps a set of instances of one prefab, created through the Zenject container, and hands them
 * out and takes them back instead of instantiating and destroying them. Initialize fills the free
 * queue. Get moves an object from the queue into the active set, places and activates it, then
 * calls IPoolable.OnSpawn. Return reverses that: it calls OnDespawn first, then disables the
 * object and reparents it under the container. An object counts as belonging to the pool only
 * while it is in the active set, so Return ignores anything else.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenject;

namespace Game.Spawn
{
    /// <summary>
    /// Реализация объектного пула
    /// </summary>
    public class ObjectPool : IObjectPool
    {
        private readonly SpawnData _data;
        /// <summary>
        /// Free instances, inactive and parented under _container; first in, first out, so the
        /// object returned longest ago is reused first.
        /// </summary>
        private readonly Queue<GameObject> _availableObjects = new Queue<GameObject>();
        /// <summary>
        /// Objects currently handed out; Return accepts only members of this set, which also
        /// rejects a second return of the same object.
        /// </summary>
        private readonly HashSet<GameObject> _activeObjects = new HashSet<GameObject>();
        private readonly Transform _container;
        private readonly DiContainer _diContainer;

        public string PoolKey => _data.PoolKey;
        public int AvailableCount => _availableObjects.Count;
        public int ActiveCount => _activeObjects.Count;

        public ObjectPool(SpawnData data, Transform container, DiContainer diContainer)
        {
            _data = data;
            _container = container;
            _diContainer = diContainer;
        }

        public void Initialize()
        {
            // Creates PoolSize instances up front, all inactive in the free queue, for example 10
            // with the default asset value.
            for (int i = 0; i < _data.PoolSize; i++)
            {
                CreateNewObject();
            }
        }

        public GameObject Get(Vector3 position, Quaternion rotation)
        {
            GameObject obj;

            if (_availableObjects.Count > 0)
            {
                obj = _availableObjects.Dequeue();
            }
            else if (_data.CanGrow)
            {
                // With the queue empty, CreateNewObject enqueues exactly one instance, so the
                // following Dequeue returns that new object.
                CreateNewObject();
                obj = _availableObjects.Dequeue();
            }
            else
            {
                // Pool exhausted and not allowed to grow, so callers receive null and must handle
                // it.
                return null;
            }

            // Detaches from the pool container before positioning, so position and rotation are
            // applied as world values at the scene root.
            obj.transform.SetParent(null);
            obj.transform.position = position;
            obj.transform.rotation = rotation;
            obj.SetActive(true);

            // Registered as active before OnSpawn runs, so Return accepts the object from that
            // point on.
            _activeObjects.Add(obj);

            // Вызываем событие спавна если объект реализует интерфейс
            obj.GetComponent<IPoolable>()?.OnSpawn();

            return obj;
        }

        public void Return(GameObject obj)
        {
            if (obj == null)
            {
                Debug.LogWarning($"[ObjectPool] Попытка вернуть null объект в пул!");
                return;
            }

            // Rejects objects from other pools and ones already returned, since a returned object
            // has left this set.
            if (!_activeObjects.Contains(obj))
            {
                Debug.LogWarning($"[ObjectPool] Объект {obj.name} не принадлежит этому пулу!");
                return;
            }

            // Вызываем событие деспавна если объект реализует интерфейс
            obj.GetComponent<IPoolable>()?.OnDespawn();

            _activeObjects.Remove(obj);
            obj.SetActive(false);
            obj.transform.SetParent(_container);
            _availableObjects.Enqueue(obj);
        }

        public void ReturnAll()
        {
            // Copies the set first because Return removes entries from _activeObjects, and
            // changing a HashSet while enumerating it throws.
            var activeObjects = new List<GameObject>(_activeObjects);
            foreach (var obj in activeObjects)
            {
                Return(obj);
            }
        }

        private GameObject CreateNewObject()
        {
            // This is the prefab asset itself, so the active-flag toggle below changes the shared
            // prefab for the duration of the call.
            var obj = _data.Prefab;
            
            // Временно дезактивируем, чтобы Zenject не сработал до инстанцирования
            bool wasActive = obj.activeSelf;
            // An instance copies the prefab's active state, so deactivating the prefab first makes
            // InstantiatePrefab produce an inactive object whose components do not run Awake or
            // OnEnable yet.
            if (wasActive)
            {
                obj.SetActive(false);
            }

            // Используем DiContainer для правильного внедрения зависимостей через Zenject
            GameObject instance;
            // The finally block restores the prefab's active flag even if instantiation throws.
            try
            {
                instance = _diContainer.InstantiatePrefab(obj, _container);
            }
            finally
            {
                // Возвращаем состояние активности
                if (wasActive)
                {
                    obj.SetActive(true);
                }
            }

            // The index is read before enqueueing; for example, with 3 free and 2 active the new
            // instance gets suffix _5, and the very first one gets _0.
            instance.name = $"{obj.name}_{AvailableCount + ActiveCount}";
            instance.SetActive(false);
            _availableObjects.Enqueue(instance);
            return instance;
        }
    }
}
