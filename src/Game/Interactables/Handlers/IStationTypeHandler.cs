using System.Threading.Tasks;
using Db.Stations;
using Game.Characters.Interfaces;
using Game.Interactables.Data;
using Game.Stations;

namespace Game.Interactables.Handlers
{
    /// <summary>
    /// Интерфейс для обработчиков конкретных типов станций.
    /// Позволяет создавать специализированную логику для каждого типа станции.
    /// </summary>
    public interface IStationTypeHandler
    {
        /// <summary>
        /// Тип станции, который обрабатывает данный handler
        /// </summary>
        EStationType HandledStationType { get; }
        
        /// <summary>
        /// Обработать взаимодействие со станцией определенного типа
        /// </summary>
        /// <param name="interactionData">Данные взаимодействия</param>
        /// <param name="character">Персонаж, инициирующий взаимодействие</param>
        /// <param name="station">Станция для взаимодействия</param>
        /// <returns>true, если взаимодействие успешно</returns>
        Task<bool> Handle(InteractionData interactionData, ICharacter character, IStation station);
    }
}
