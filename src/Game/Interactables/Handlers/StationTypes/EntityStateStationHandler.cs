/*
 * Toggles an EntityState station between processing and idle on each click, with no UI. It starts
 * an open-ended process when the station is idle and cancels the current one when it is busy. It
 * then saves station state and fires TavernStateChangedSignal with the new flag.
 */
using System;
using System.Threading.Tasks;
using Game.Core.Uids;
using Game.Characters.Interfaces;
using Game.Interactables.Data;
using Db.Stations;
using Game.Stations;
using Game.Tavern;
using UnityEngine;
using Zenject;

namespace Game.Interactables.Handlers.StationTypes
{
    /// <summary>
    /// Обработчик станций типа EntityState (например, Таверна).
    /// Эти станции не имеют UI, просто переключают состояние.
    /// </summary>
    public class EntityStateStationHandler : IStationTypeHandler
    {
        private readonly SignalBus _signalBus;
        private readonly StationFacade _stationFacade;

        public EStationType HandledStationType => EStationType.EntityState;

        public EntityStateStationHandler(SignalBus signalBus, StationFacade stationFacade)
        {
            _signalBus = signalBus;
            _stationFacade = stationFacade;
        }

        /// <inheritdoc />
        public async Task<bool> Handle(InteractionData interactionData, ICharacter character, IStation station)
        {
            Debug.Log($"[{nameof(EntityStateStationHandler)}] Переключаю состояние {interactionData.Name} для {character.Type}");

            try
            {
                // Переключаем состояние станции (активна/неактивна)
                bool isActive = !station.State.IsProcessing;
                // isActive describes the state after the toggle. An idle station is started and
                // reports true, and a processing station is cancelled and reports false.
                if (isActive)
                {
                    // The process is started with an empty Uid and long.MaxValue as its second
                    // argument.
                    station.TryStartProcess(Uid.Empty, long.MaxValue);
                }
                else
                {
                    station.CancelProcess();
                }

                // Сохраняем состояние станции
                _stationFacade.Save();

                // Отправляем сигнал об изменении состояния
                _signalBus.TryFire(new TavernStateChangedSignal(isActive));

                Debug.Log($"[{nameof(EntityStateStationHandler)}] Состояние станции {interactionData.Name}: {(isActive ? "Активно" : "Неактивно")}");

                await Task.Yield();
                return true;
            }
            catch (Exception ex)
            {
                // The exception is logged and false is returned. Anything done before the throw,
                // such as starting or cancelling the process, is not undone.
                Debug.LogError($"[{nameof(EntityStateStationHandler)}] Ошибка переключения состояния {interactionData.Name}: {ex.Message}");
                return false;
            }
        }
    }
}
