/*
 * Each frame, finds processing stations whose wall-clock deadline has passed and handles them by
 * their type in the stations database. A cooking station emits one dish and a DishCookedSignal per
 * step, then either schedules the next step or cancels the process when the batch is done. An
 * order station either finishes eating or finishes cleaning. Finishing eating swaps in an empty
 * plate, lets the visitor pay and pays the player a reward; finishing cleaning restarts the cycle
 * through the order handler. A single SaveAll at the end of the tick persists everything if any
 * station was handled.
 */
using UnityEngine;
using Zenject;
using Game.Stations;
using Game.Core.Uids;
using Game.Interactables.Handlers.StationTypes;
using Db.Stations;
using Game.Currency;
using Game.Stations.Signals;

namespace Game.Stations
{
    public class StationTickService : ITickable
    {
        private readonly IStationRepository _repository;
        private readonly RecipeCookingDomain _cookingDomain;
        private readonly OrderStationDomain _orderDomain;
        private readonly OrderStationHandler _orderHandler;
        private readonly IStationsBase _stationsBase;
        private readonly ICurrencyService _currencyService;

        private readonly SignalBus _signalBus;

        public StationTickService(
            IStationRepository repository,
            RecipeCookingDomain cookingDomain,
            OrderStationDomain orderDomain,
            OrderStationHandler orderHandler,
            IStationsBase stationsBase,
            ICurrencyService currencyService,
            SignalBus signalBus)
        {
            _repository = repository;
            _cookingDomain = cookingDomain;
            _orderDomain = orderDomain;
            _orderHandler = orderHandler;
            _stationsBase = stationsBase;
            _currencyService = currencyService;
            _signalBus = signalBus;
        }

        public void Tick()
        {
            // One timestamp serves every comparison in this tick; a cooking reschedule takes its
            // own, later timestamp.
            long now = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
            var stations = _repository.GetAll();
            var anySaved = false;

            // Проверяем завершение операций
            foreach (var stationInterface in stations)
            {
                // Skips stations that are idle, have no finish time or are not yet due. Example:
                // with a finish time of 1,005,000 and now 1,004,999, the station waits.
                if (!stationInterface.State.IsProcessing ||
                    stationInterface.State.FinishUnixTimeMs == 0 ||
                    now < stationInterface.State.FinishUnixTimeMs)
                {
                    continue;
                }

                // Определяем тип станции через базу данных станций
                var stationVo = GetStationVo(stationInterface);
                // A station with no known type stays due and is looked at again every tick.
                if (stationVo == null)
                {
                    continue;
                }

                // Types other than Cooking and Order are left processing and do not trigger a
                // save.
                switch (stationVo.type)
                {
                    case EStationType.Cooking:
                        HandleCookingCompletion(stationInterface);
                        // The save flag is set whether or not the handler changed anything.
                        anySaved = true;
                        break;

                    case EStationType.Order:
                        HandleOrderCompletion(stationInterface);
                        anySaved = true;
                        break;
                }
            }

            // Сохраняем состояние если что-то изменилось
            if (anySaved)
            {
                _repository.SaveAll();
            }
        }

        /// <summary>
        /// Получает VO настройку станции для указанного интерфейса станции
        /// </summary>
        private StationVo GetStationVo(IStation stationInterface)
        {
            // Сначала пытаемся получить по ID станции
            var stationVo = _stationsBase.GetStation(stationInterface.StationId);
            if (stationVo != null)
            {
                return stationVo;
            }

            // Если не нашли по ID, пытаемся получить через StationInteractable
            var stationInteractable = Interactables.Impls.StationInteractable.GetByStation(stationInterface);
            if (stationInteractable != null && !string.IsNullOrEmpty(stationInteractable.Uid))
            {
                var originalUid = global::Core.IdMapping.UidMappingService.GetOrCreateUid(stationInteractable.Uid);
                stationVo = _stationsBase.GetStation(originalUid);
            }

            return stationVo;
        }

        /// <summary>
        /// Обрабатывает завершение процесса готовки
        /// </summary>
        private void HandleCookingCompletion(IStation stationInterface)
        {
            // ActiveProcessId holds the dish id that TryStartCooking passed to the station.
            Uid dishId = stationInterface.State.ActiveProcessId;
            if (_cookingDomain.TryEmitResult(stationInterface, dishId))
            {
                // Fires with count 1 per step. If emitting fails, no signal is fired, but the
                // batch counter still goes down.
                _signalBus.Fire(new DishCookedSignal(dishId, 1, stationInterface.StationId));
            }

            // Если осталось ещё блюда — немедленно запускаем следующую партию
            if (stationInterface.State.ProcessRemainingCount > 0)
            {
                // The guard keeps the counter from going below zero.
                stationInterface.State.ProcessRemainingCount--;
            }

            // Example: a batch of 3 starts with 3 remaining. It goes 3→2 and reschedules, 2→1 and
            // reschedules, then 1→0 and cancels, emitting 3 dishes in all.
            if (stationInterface.State.ProcessRemainingCount > 0)
            {
                long now = System.DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
                long stepDuration = stationInterface.State.ProcessStepDurationMs;
                // A step duration of zero or less is replaced with 1000 ms.
                if (stepDuration <= 0)
                {
                    stepDuration = 1000L; // fallback 1 секунда
                }

                // This direct field write raises no OnStateChanged. The next step counts from now,
                // so lateness is not caught up.
                stationInterface.State.FinishUnixTimeMs = now + stepDuration;
                // IsProcessing и ActiveProcessId остаются прежними — партия следующая
                return;
            }

            // Clears the process id and finish time and raises the change event; the batch
            // counters stay at 0.
            stationInterface.CancelProcess();
        }

        /// <summary>
        /// Обрабатывает завершение процесса заказа
        /// </summary>
        private void HandleOrderCompletion(IStation stationInterface)
        {
            // Проверяем завершение приема пищи
            if (_orderDomain.IsEating(stationInterface))
            {
                Debug.Log($"[{nameof(StationTickService)}] Станция {stationInterface.StationId}: завершен прием пищи");
                // The reward is paid after this call and reads ActiveProcessId at that point, so
                // it uses whatever id FinishEating leaves there.
                _orderDomain.FinishEating(stationInterface);

                // Заменяем блюдо на пустую тарелку и передаем посетителю сигнал оплаты
                var orderView = GetOrderStationView(stationInterface);
                // Without a view, the plate swap and the visitor update are skipped, but the
                // reward is still paid.
                if (orderView != null)
                {
                    _orderHandler.ReplaceWithEmptyDish(stationInterface, orderView);

                    // Передаем сигнал к посетителю что можно оплачивать
                    if (orderView.CurrentVisitor != null)
                    {
                        orderView.CurrentVisitor.SetCanEatingValue(false);
                        orderView.CurrentVisitor.SetCanPayValue(true);
                        Debug.Log("[StationTickService] Посетитель может оплачивать после завершения еды");
                    }
                }

                TryPayRewardToPlayer(stationInterface);
            }
            // Проверяем завершение уборки
            else if (_orderDomain.IsCleaning(stationInterface))
            {
                Debug.Log($"[{nameof(StationTickService)}] Станция {stationInterface.StationId}: завершена уборка");

                // Завершаем цикл и перезапускаем станцию
                var orderView = GetOrderStationView(stationInterface);
                // Without a view, nothing changes the state here, so the finished cleaning is
                // found again on later ticks.
                if (orderView != null)
                {
                    _orderHandler.FinishCycleAndRestart(stationInterface, orderView);
                }
            }
        }

        private void TryPayRewardToPlayer(IStation stationInterface)
        {
            Uid dishId = stationInterface.State.ActiveProcessId;
            // An empty process id gives no reward.
            if (dishId == Uid.Empty)
                return;

            // The process id is passed on and looked up as a dish currency id.
            if (!_cookingDomain.TryGetRewardForDish(dishId, out var reward))
                return;

            // A failed credit is only logged and is not tried again.
            if (!_currencyService.AddPlayer(reward))
            {
                Debug.LogWarning($"[{nameof(StationTickService)}] Не удалось начислить награду {reward.Value} за блюдо {dishId}");
            }
        }

        /// <summary>
        /// Получает OrderStationView для указанной станции
        /// </summary>
        private Game.Stations.OrderStationView GetOrderStationView(IStation stationInterface)
        {
            // Ищем StationInteractable по StationId
            var stationInteractable = Interactables.Impls.StationInteractable.GetByStation(stationInterface);
            if (stationInteractable == null)
            {
                Debug.LogWarning($"[{nameof(StationTickService)}] Не найден StationInteractable для станции {stationInterface.StationId}");
                return null;
            }

            // Получаем OrderStationView через StationInteractable
            return stationInteractable.GetStationView<Game.Stations.OrderStationView>();
        }
    }
}
