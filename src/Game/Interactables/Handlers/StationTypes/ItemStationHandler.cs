/*
 * Opens the order menu when an Item station's id matches the tavern menu id. It returns false,
 * with a warning, for any other id and returns false for null interaction data. The method runs
 * synchronously and wraps its result in an already completed task.
 */
using System;
using System.Threading.Tasks;
using Game.Characters.Interfaces;
using Game.Interactables.Data;
using Db.Stations;
using Game.Stations;
using Game.UI.OrderMenu;
using UnityEngine;

namespace Game.Interactables.Handlers.StationTypes
{
    /// <summary>
    /// Обработчик Item-станций вроде TavernMenu.
    /// На таких станциях не происходит инвентарная транзакция; взаимодействие сразу открывает экран.
    /// </summary>
    public sealed class ItemStationHandler : IStationTypeHandler
    {
        /// <summary>
        /// Compared ignoring case, so "st_tavernmenu" matches as well.
        /// </summary>
        private const string TavernMenuStationId = "ST_TavernMenu";

        private readonly OrderMenuController _orderMenuController;

        public EStationType HandledStationType => EStationType.Item;

        public ItemStationHandler(OrderMenuController orderMenuController)
        {
            _orderMenuController = orderMenuController;
        }

        /// <summary>
        /// Only interactionData is read. The character and the station do not affect the result.
        /// </summary>
        public Task<bool> Handle(InteractionData interactionData, ICharacter character, IStation station)
        {
            if (interactionData == null)
            {
                return Task.FromResult(false);
            }

            if (string.Equals(interactionData.Id, TavernMenuStationId, StringComparison.OrdinalIgnoreCase))
            {
                _orderMenuController.Show();
                return Task.FromResult(true);
            }

            // Unrecognised Item stations are logged with both id and name and reported as not
            // handled.
            Debug.LogWarning($"[{nameof(ItemStationHandler)}] Неизвестная Item-станция: id='{interactionData.Id}', name='{interactionData.Name}'");
            return Task.FromResult(false);
        }
    }
}
