/*
 * Handles an interaction with an item by sorting its id into pickup, use, examine, menu or generic
 * and running the matching branch. Pickup is the only branch that changes game state: it credits
 * one unit of the item's currency to the character, fires a resource auto-select signal for
 * resource items, then lets the source run its own interaction. The menu branch opens the order
 * menu through the injected controller, and the other branches only log and wait. Exceptions from
 * any branch are caught and reported as false.
 */
using System.Threading.Tasks;
using Core.IdMapping;
using Db.Currencies;
using Game.Characters.Interfaces;
using Game.Core.Uids;
using Game.Currency;
using Game.Interactables.Data;
using Game.Inventory.Abstractions;
using Game.Inventory.Signals;
using Game.UI.OrderMenu;
using UnityEngine;
using Zenject;

namespace Game.Interactables.Handlers
{
    /// <summary>
    /// Обработчик взаимодействий с предметами
    /// </summary>
    public class ItemInteractionHandler : IInteractionHandler
    {
        private readonly SignalBus _signalBus;
        private readonly ICurrencyService _currencyService;
        private readonly ICurrenciesBase _currenciesBase;
        private readonly IInventoryRepository _inventoryRepository;
        private readonly OrderMenuController _orderMenuController;

        public EInteractableType HandledType => EInteractableType.Item;
        
        public ItemInteractionHandler(
            SignalBus signalBus, 
            ICurrencyService currencyService,
            ICurrenciesBase currenciesBase,
            IInventoryRepository inventoryRepository,
            OrderMenuController orderMenuController)
        {
            _signalBus = signalBus;
            _currencyService = currencyService;
            _currenciesBase = currenciesBase;
            _inventoryRepository = inventoryRepository;
            _orderMenuController = orderMenuController;
        }

        public async Task<bool> HandleInteraction(InteractionData interactionData, ICharacter character, IInteractable source)
        {
            Debug.Log($"[{nameof(ItemInteractionHandler)}] Обрабатываю взаимодействие с предметом: {interactionData.Name}");
            
            try
            {
                // Определяем тип предмета и соответствующее взаимодействие
                var itemType = DetermineItemType(interactionData);
                
                switch (itemType)
                {
                    case "pickup":
                        return await HandlePickupInteraction(interactionData, character, source);
                    case "use":
                        return await HandleUseInteraction(interactionData, character);
                    case "examine":
                        return await HandleExamineInteraction(interactionData, character);
                    case "menu":
                        return await HandleMenuInteraction(interactionData, character);
                    default:
                        return await HandleGenericItemInteraction(interactionData, character);
                }
            }
            catch (System.Exception e)
            {
                // Only the exception message is logged here; the stack trace is dropped.
                Debug.LogError($"[{nameof(ItemInteractionHandler)}] Ошибка при обработке взаимодействия: {e.Message}");
                return false;
            }
        }
        
        /// <summary>
        /// Substring tests on the lowercased Id run in order and the first match wins, so "c_"
        /// beats every other keyword. An id like "c_menu" is a pickup, not a menu. Any id with a c
        /// right before an underscore, such as "magic_wand", also counts as a pickup, and
        /// "scroll_read" becomes examine only because it contains none of "c_", "use" or "consume".
        /// </summary>
        private string DetermineItemType(InteractionData interactionData)
        {
            // Логика определения типа предмета по ID или другим параметрам
            if (interactionData.Id.ToLower().Contains("c_"))
                return "pickup";
            if (interactionData.Id.ToLower().Contains("use") || interactionData.Id.ToLower().Contains("consume"))
                return "use";
            if (interactionData.Id.ToLower().Contains("examine") || interactionData.Id.ToLower().Contains("read"))
                return "examine";
            if (interactionData.Id.ToLower().Contains("menu") || interactionData.Id.ToLower() == "tavern_menu")
                return "menu";
            
            return "generic";
        }
        
        private async Task<bool> HandlePickupInteraction(InteractionData interactionData, ICharacter character, IInteractable source)
        {
            Debug.Log($"[{nameof(ItemInteractionHandler)}] Подбираю предмет: {interactionData.Name}");

            // The string id is mapped to a Uid. An Empty result ends the pickup with false before
            // anything is credited or the source is touched.
            var itemUid = UidMappingService.GetOrCreateUid(interactionData.Id);
            if (itemUid == Uid.Empty)
            {
                Debug.Log($"[{nameof(ItemInteractionHandler)}] itemUid почему-то Empty: {interactionData.Name}");
                return false;
            }
            
            var characterUid = character.Uid;
            // Exactly one unit is credited per pickup, keyed by the item's own Uid, to the
            // character's Uid.
            var currencyAmount = new CurrencyAmount(itemUid, 1);
            _currencyService.Add(characterUid, currencyAmount);

            // Автовыбор новой категории, если подобрали ресурс новой категории
            // Получаем CurrencyVo из базы данных для проверки типа
            if (_currenciesBase.TryGetCurrency(itemUid, out var currencyVo))
            {
                // Если это ресурс - пытаемся автоматически выбрать его категорию
                if (currencyVo.type == ECurrencyType.Resource)
                {
                    // Получаем inventoryId персонажа
                    Game.Core.Uids.Uid inventoryId = characterUid; // fallback
                    // The inventory id is looked up by owner. When the character has no registered
                    // inventory, the signal carries the character's Uid itself.
                    if (_inventoryRepository.OwnerToInventoryId.TryGetValue(characterUid, out var foundInventoryId))
                    {
                        inventoryId = foundInventoryId;
                    }
                    
                    // This handler fires the signal for every Resource pickup and does not check
                    // whether the category was already selected.
                    _signalBus.Fire(new AutoSelectPickedResourceSignal(inventoryId, itemUid));
                }
            }
            
            // The source's own interaction runs only after the currency has been credited, and its
            // bool result is not used. Once the Uid is valid, this branch returns true.
            await source.Interact(character);
            return true;
        }
        
        private async Task<bool> HandleUseInteraction(InteractionData interactionData, ICharacter character)
        {
            Debug.Log($"[{nameof(ItemInteractionHandler)}] Использую предмет: {interactionData.Name}");
            
            await Task.Delay(100);
            return true;
        }
        
        private async Task<bool> HandleExamineInteraction(InteractionData interactionData, ICharacter character)
        {
            Debug.Log($"[{nameof(ItemInteractionHandler)}] Изучаю предмет: {interactionData.Name}");
            
            await Task.Delay(100);
            return true;
        }
        
        private async Task<bool> HandleMenuInteraction(InteractionData interactionData, ICharacter character)
        {
            Debug.Log($"[{nameof(ItemInteractionHandler)}] Открываю меню: {interactionData.Name}");
            
            // The menu is shown synchronously. Task.Yield only makes the method hand back an
            // incomplete task so that the caller resumes later.
            _orderMenuController.Show();
            await Task.Yield();
            
            return true;
        }
        
        private async Task<bool> HandleGenericItemInteraction(InteractionData interactionData, ICharacter character)
        {
            Debug.Log($"[{nameof(ItemInteractionHandler)}] Общее взаимодействие с предметом: {interactionData.Name}");
            
            await Task.Delay(100);
            return true;
        }
    }
}
