/*
 * Looks up a dish's prefab in DishAssets. As a side effect, it records the prefab of the empty
 * dish tied to that dish in the menu base, so that GetEmptyDishPrefab can return it later.
 */
using Db.Assets;
using Db.DishMenu;
using Game.Core.Uids;
using UnityEngine;

namespace Game.Dishes
{
    /// <summary>
    /// Поставщик префабов блюд и префаба пустой посуды.
    /// </summary>
    public class DishPrefabProvider
    {
        private readonly IDishMenuBase _dishMenuBase;
        private GameObject _emptyDishPrefab;

        public DishPrefabProvider(IDishMenuBase dishMenuBase)
        {
            _dishMenuBase = dishMenuBase;
        }

        public GameObject GetPrefab(Uid dishId)
        {
            var dishData = DishAssets.Get(dishId);
            if (dishData == null)
            {
                Debug.LogError($"[{nameof(DishPrefabProvider)}] Не удалось загрузить DishData для {dishId}");
                return null;
            }

            // Missing data or a missing prefab is logged as an error and returns null before the
            // empty-dish lookup runs.
            if (dishData.prefab == null)
            {
                Debug.LogError($"[{nameof(DishPrefabProvider)}] Префаб не установлен для блюда {dishId}");
                return null;
            }

            if (_dishMenuBase != null)
            {
                var dish = _dishMenuBase.GetDishByCurrencyId(dishId);
                // resNeedToTake names the empty dish's asset. It is used only when both it and the
                // menu entry id are non-empty and its asset has a prefab; otherwise the prefab
                // stored earlier stays.
                var emptyDishId = dish.resNeedToTake;
                if (dish.id != Uid.Empty && emptyDishId != Uid.Empty)
                {
                    var emptyDishData = DishAssets.Get(emptyDishId);
                    if (emptyDishData != null && emptyDishData.prefab != null)
                    {
                        _emptyDishPrefab = emptyDishData.prefab;
                    }
                }
            }

            return dishData.prefab;
        }

        /// <summary>
        /// Null until GetPrefab finds an empty dish or SetEmptyDishPrefab is called.
        /// </summary>
        public GameObject GetEmptyDishPrefab()
        {
            return _emptyDishPrefab;
        }

        public void SetEmptyDishPrefab(GameObject emptyDishPrefab)
        {
            _emptyDishPrefab = emptyDishPrefab;
        }
    }
}
