using System.Threading.Tasks;
using Game.Characters.Interfaces;
using Game.Interactables.Data;

namespace Game.Interactables
{
    /// <summary>
    /// Базовый интерфейс для обработчиков взаимодействий.
    /// Реализует паттерн Command/Strategy для обработки различных типов взаимодействий.
    /// </summary>
    public interface IInteractionHandler
    {
        /// <summary>
        /// The EInteractableType this handler serves; nothing in the contract stops two handlers
        /// from declaring the same type.
        /// </summary>
        EInteractableType HandledType { get; }
        
        Task<bool> HandleInteraction(InteractionData interactionData, ICharacter character, IInteractable source);
    }
}
