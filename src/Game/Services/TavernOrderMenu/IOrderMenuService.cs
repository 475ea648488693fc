using System.Collections.Generic;
using Game.Core.Uids;

namespace Game.Services.TavernOrderMenu
{
    /// <summary>
    /// Сервис для управления доступными блюдами в таверне.
    /// Отвечает за хранение доступных рецептов (UIDs) и логику их применения.
    /// </summary>
    public interface IOrderMenuService
    {
        IReadOnlyList<Uid> GetAvailableDishes();
        bool IsDishAvailable(Uid dishId);
        void AddDish(Uid dishId);
        void RemoveDish(Uid dishId);
        /// <summary>
        /// Flips a dish's availability, doing the work of IsDishAvailable plus AddDish or
        /// RemoveDish in one call.
        /// </summary>
        void ToggleDish(Uid dishId);
        void Load();
        void Save();
    }
}
