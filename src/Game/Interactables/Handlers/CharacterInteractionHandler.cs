/*
 * Routes an interaction with a character to one of four branches by looking for keywords in the
 * interaction id, and reports success as a bool. HandleInteraction asks DetermineCharacterType for
 * a branch label and awaits the matching branch method. Every branch logs, waits 100 ms and
 * returns true, so false comes back only when an exception is thrown on the way.
 */
using System.Threading.Tasks;
using Game.Characters.Interfaces;
using Game.Interactables.Data;
using Zenject;
using UnityEngine;

namespace Game.Interactables.Handlers
{
    /// <summary>
    /// Обработчик взаимодействий с персонажами (NPC)
    /// </summary>
    public class CharacterInteractionHandler : IInteractionHandler
    {
        private readonly SignalBus _signalBus;
        
        public EInteractableType HandledType => EInteractableType.Character;

        public CharacterInteractionHandler(SignalBus signalBus)
        {
            _signalBus = signalBus;
        }

        /// <summary>
        /// Any exception from classification or a branch is caught below, logged with its message
        /// only, and turned into false instead of reaching the caller. For example, a null Id makes
        /// ToLower throw.
        /// </summary>
        public async Task<bool> HandleInteraction(InteractionData interactionData, ICharacter character, IInteractable source)
        {
            Debug.Log($"[{nameof(CharacterInteractionHandler)}] Обрабатываю взаимодействие с персонажем: {interactionData.Name}");
            
            try
            {
                // Определяем тип персонажа и соответствующее поведение
                var characterType = DetermineCharacterType(interactionData);
                
                // A label that matches none of the three listed strings falls to the default
                // branch; DetermineCharacterType can only return "generic" in that case.
                switch (characterType)
                {
                    case "quest_giver":
                        return await HandleQuestGiverInteraction(interactionData, character);
                    case "merchant":
                        return await HandleMerchantInteraction(interactionData, character);
                    case "trainer":
                        return await HandleTrainerInteraction(interactionData, character);
                    default:
                        return await HandleGenericCharacterInteraction(interactionData, character);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[{nameof(CharacterInteractionHandler)}] Ошибка при обработке взаимодействия: {e.Message}");
                return false;
            }
        }
        
        /// <summary>
        /// The checks are case-insensitive substring matches on Id and run in a fixed order, so the
        /// first hit wins. An id such as "Quest_Shop" yields quest_giver, never merchant, because
        /// the quest and giver test comes first.
        /// </summary>
        private string DetermineCharacterType(InteractionData interactionData)
        {
            // Логика определения типа персонажа
            if (interactionData.Id.ToLower().Contains("quest") || interactionData.Id.ToLower().Contains("giver"))
                return "quest_giver";
            if (interactionData.Id.ToLower().Contains("merchant") || interactionData.Id.ToLower().Contains("shop"))
                return "merchant";
            if (interactionData.Id.ToLower().Contains("trainer") || interactionData.Id.ToLower().Contains("teacher"))
                return "trainer";
            
            // Reached when none of the six keywords appears anywhere in the id, which includes an
            // empty id.
            return "generic";
        }
        
        private async Task<bool> HandleQuestGiverInteraction(InteractionData interactionData, ICharacter character)
        {
            Debug.Log($"[{nameof(CharacterInteractionHandler)}] Открываю диалог с дающим квесты: {interactionData.Name}");
            
            // Apart from the log line, the branch does nothing; the 100 ms wait makes the call
            // complete asynchronously before it returns true.
            await Task.Delay(100);
            return true;
        }
        
        private async Task<bool> HandleMerchantInteraction(InteractionData interactionData, ICharacter character)
        {
            Debug.Log($"[{nameof(CharacterInteractionHandler)}] Открываю магазин торговца: {interactionData.Name}");
            
            await Task.Delay(100);
            return true;
        }
        
        private async Task<bool> HandleTrainerInteraction(InteractionData interactionData, ICharacter character)
        {
            Debug.Log($"[{nameof(CharacterInteractionHandler)}] Открываю меню обучения: {interactionData.Name}");
            
            await Task.Delay(100);
            return true;
        }
        
        private async Task<bool> HandleGenericCharacterInteraction(InteractionData interactionData, ICharacter character)
        {
            Debug.Log($"[{nameof(CharacterInteractionHandler)}] Открываю общий диалог с: {interactionData.Name}");
            
            await Task.Delay(100);
            return true;
        }
    }
}
