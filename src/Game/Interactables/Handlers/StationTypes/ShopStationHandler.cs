/*
 * Handles the shop station type by showing the shop window through ShopController; the work runs
 * synchronously and the returned task completes with true.
 */
using System.Threading.Tasks;
using Db.Stations;
using Game.Characters.Interfaces;
using Game.Interactables.Data;
using Game.Stations;
using Game.UI.Shop;
using UnityEngine;

namespace Game.Interactables.Handlers.StationTypes
{
    /// <summary>
    /// Обработчик станции магазина: открывает окно магазина.
    /// </summary>
    public class ShopStationHandler : IStationTypeHandler
    {
        private readonly ShopController _shopController;

        public EStationType HandledStationType => EStationType.Shop;

        public ShopStationHandler(ShopController shopController)
        {
            _shopController = shopController;
        }

        public async Task<bool> Handle(InteractionData interactionData, ICharacter character, IStation station)
        {
            Debug.Log("[ShopStationHandler] Открытие магазина: " + interactionData.Name);
            _shopController.Show();
            // Awaiting Task.CompletedTask finishes at once, so the result is returned within the
            // same call.
            await Task.CompletedTask;
            return true;
        }
    }
}
