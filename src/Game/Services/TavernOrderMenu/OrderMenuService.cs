/*
 * Keeps the list of dish Uids offered for ordering, mirrored in the orderMenu section of the save
 * data. The constructor loads the saved list. On the first run, when the section is not yet marked
 * initialized, it seeds an empty list with the first dish's currency Uid. Every change that alters
 * the list writes it back and saves the whole game data at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Core.SaveSystem;
using Db.DishMenu;
using UnityEngine;
using Game.Core.Uids;

namespace Game.Services.TavernOrderMenu
{
    /// <summary>
    /// Сервис управления меню блюд для заказа
    /// </summary>
    public class OrderMenuService : IOrderMenuService
    {
        private readonly IGameDataProvider _gameDataProvider;
        private readonly IDishMenuBase _dishMenuBase;
        /// <summary>
        /// Working copy of the saved list. Load replaces it and Save copies it back with ToList, so
        /// the save data never shares this list instance.
        /// </summary>
        private List<Uid> _availableDishes = new List<Uid>();

        public OrderMenuService(IGameDataProvider gameDataProvider, IDishMenuBase dishMenuBase)
        {
            _gameDataProvider = gameDataProvider;
            _dishMenuBase = dishMenuBase;
            Load();
            EnsureInitializedDefaults();
        }

        public IReadOnlyList<Uid> GetAvailableDishes()
        {
            return _availableDishes.AsReadOnly();
        }

        public bool IsDishAvailable(Uid dishId)
        {
            return _availableDishes.Contains(dishId);
        }

        public void AddDish(Uid dishId)
        {
            if (!_availableDishes.Contains(dishId))
            {
                _availableDishes.Add(dishId);
                Save();
            }
        }

        public void RemoveDish(Uid dishId)
        {
            // Remove reports whether the Uid was present, so removing an absent dish triggers no
            // save.
            if (_availableDishes.Remove(dishId))
            {
                Save();
            }
        }

        public void ToggleDish(Uid dishId)
        {
            if (IsDishAvailable(dishId))
            {
                RemoveDish(dishId);
            }
            else
            {
                AddDish(dishId);
            }
        }

        public void Load()
        {
            var data = _gameDataProvider.Data.orderMenu;
            // Calling Load discards any in-memory changes that were not saved.
            _availableDishes = data.availableDishes.ToList();
        }

        private void EnsureInitializedDefaults()
        {
            var data = _gameDataProvider.Data.orderMenu;
            if (data.isInitialized)
            {
                return;
            }

            // The flag is set before seeding, so even a menu that stays empty is not seeded again
            // on later runs. The Save below persists the flag.
            data.isInitialized = true;

            // Первый запуск/сброс сохранения: если список пуст, добавляем первое блюдо из меню.
            if (_availableDishes.Count == 0)
            {
                var dishes = _dishMenuBase.GetAllDishes();
                if (dishes != null && dishes.Length > 0)
                {
                    var firstDish = dishes[0].dishCurrencyId;
                    if (firstDish != Uid.Empty)
                    {
                        _availableDishes.Add(firstDish);
                    }
                }
            }

            Save();
        }

        public void Save()
        {
            var data = _gameDataProvider.Data.orderMenu;
            data.availableDishes = _availableDishes.ToList();
            _gameDataProvider.Save();
        }
    }
}
