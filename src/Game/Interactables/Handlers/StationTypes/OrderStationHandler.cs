/*
 * Runs the order-station cycle for the tavern. Opening the tavern moves each order station to
 * waiting for a visitor and queues a spawn request. One background loop picks queued stations at
 * random and spawns visitors, keeping a shared minimum gap between spawns. An arriving visitor
 * picks a dish and makes the station tappable, then a tap accepts the order and delivering the
 * held dish starts eating, each stage guarded by a per-frame timeout. After eating, the station
 * waits for its empty dish to be picked up before the next visitor, and closing the tavern cancels
 * spawning and deactivates idle stations. The tavern flag, the spawn queue, the per-station
 * timeout sources and the pending-cleanup map are shared by all these paths, and the station
 * facade is saved after most state changes.
 */
using Core.IdMapping;
using Cysharp.Threading.Tasks;
using Db.OrderStation;
using Db.Stations;
using Game.Characters.Visitors;
using Game.Core.Uids;
using Game.Currency;
using Game.Dishes;
using Game.Interactables.Data;
using Game.Interactables.Impls;
using Game.Inventory;
using Game.PlayerHeldItem;
using Game.Spawn;
using Game.Stations;
using Game.Stations.Signals;
using Game.Tavern;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;
using Object = UnityEngine.Object;

namespace Game.Interactables.Handlers.StationTypes
{
	/// <summary>
	/// Zenject must call Initialize before tavern signals can reach OnTavernStateChanged, and
	/// Dispose undoes it; the two injected fields below are filled by field injection rather than
	/// by the constructor.
	/// </summary>
	public class OrderStationHandler : IStationTypeHandler, IInitializable, IDisposable
	{
                /// <summary>
                /// Pairs a station with its view so the queue processor can check and spawn for it
                /// later without looking the view up again.
                /// </summary>
                private readonly struct SpawnRequest
                {
                        public SpawnRequest(IStation station, OrderStationView stationView)
                        {
                                Station = station;
                                StationView = stationView;
                        }

                        public IStation Station { get; }
                        public OrderStationView StationView { get; }
                }

		private readonly SignalBus _signalBus;
		private readonly StationFacade _stationFacade;
		private readonly OrderStationDomain _orderDomain;
		private readonly ISpawnService _spawnService;
		private readonly IPlayerHeldItemService _playerHeldItemService;
		private readonly IInventoryService _inventoryService;
		private readonly DishPrefabProvider _dishPrefabProvider;
		private readonly IStationsBase _stationsBase;
		private readonly IOrderStationTimingsBase _timings;
		/// <summary>
		/// Holds stations whose empty dish has been placed but not yet picked up. Only
		/// ReplaceWithEmptyDish adds an entry and only OnEmptyDishPickup removes one; while an
		/// entry exists, the station is not reset on open, not deactivated on close, and gets no
		/// new visitor.
		/// </summary>
		private readonly Dictionary<Uid, (IStation station, OrderStationView stationView)> _stationsWaitingForCleanup = new();
                /// <summary>
                /// The list and the id set change together in EnqueueSpawnRequest, the processor
                /// and ResetSpawnScheduler, so each station has at most one pending request.
                /// </summary>
                private readonly List<SpawnRequest> _spawnRequests = new();
                private readonly HashSet<Uid> _queuedStationIds = new();
                /// <summary>
                /// At most one accept-order timer per station; the running timer removes its own
                /// entry in its finally block only if the entry still holds its own source.
                /// </summary>
                private readonly Dictionary<Uid, CancellationTokenSource> _acceptOrderTimeoutCtsByStation = new();
                private readonly Dictionary<Uid, CancellationTokenSource> _deliverDishTimeoutCtsByStation = new();
                /// <summary>
                /// Null while the tavern is closed. GetSpawnVisitorsToken then returns
                /// CancellationToken.None, and EnsureSpawnQueueProcessorRunning treats that as a
                /// reason not to start.
                /// </summary>
                private CancellationTokenSource _spawnVisitorsCts;
                /// <summary>
                /// MinValue means the next spawn may happen at once; it is reset to that on every
                /// open and close.
                /// </summary>
                private DateTimeOffset _nextSpawnAllowedTime = DateTimeOffset.MinValue;
                private bool _isTavernOpen;
                /// <summary>
                /// Keeps a single processor loop; set on entry to RunSpawnQueueProcessor and
                /// cleared in its finally block.
                /// </summary>
                private bool _isSpawnQueueProcessorRunning;
                [Inject] private Game.Quests.Trackers.CleanObjectiveTracker _cleanObjectiveTracker;
                [Inject] private Game.Inventory.Abstractions.ICurrencyInventoryService _currencyInventoryService;

                public EStationType HandledStationType => EStationType.Order;

		public OrderStationHandler(
			SignalBus signalBus,
			StationFacade stationFacade,
			OrderStationDomain orderDomain,
			ISpawnService spawnService,
			IPlayerHeldItemService playerHeldItemService,
			IInventoryService inventoryService,
			DishPrefabProvider dishPrefabProvider,
			IStationsBase stationsBase,
			IOrderStationTimingsBase orderStationTimings)
		{
			_signalBus = signalBus;
			_stationFacade = stationFacade;
			_orderDomain = orderDomain;
			_spawnService = spawnService;
			_playerHeldItemService = playerHeldItemService;
			_inventoryService = inventoryService;
			_dishPrefabProvider = dishPrefabProvider;
			_stationsBase = stationsBase;
			_timings = orderStationTimings;
		}

		public void Initialize()
		{
			// Tavern open/close signals are the only trigger that activates, resets or deactivates
			// stations in bulk.
			_signalBus.Subscribe<TavernStateChangedSignal>(OnTavernStateChanged);
			Debug.Log($"[OrderStationHandler] Инициализирован и подписан на события таверны");
		}

		public void Dispose()
		{
			_signalBus.TryUnsubscribe<TavernStateChangedSignal>(OnTavernStateChanged);
                        // Spawning is stopped and the queue emptied before the timeout sources are
                        // cancelled.
                        CancelSpawnVisitorsToken();
                        ResetSpawnScheduler();

                        // Each timer is cancelled and disposed here, and failures are swallowed so
                        // that one bad source does not stop the cleanup of the rest.
                        foreach (var cts in _acceptOrderTimeoutCtsByStation.Values)
                        {
                                try
                                {
                                        cts.Cancel();
                                        cts.Dispose();
                                }
                                catch
                                {
                                        // ignored
                                }
                        }

                        _acceptOrderTimeoutCtsByStation.Clear();

                        foreach (var cts in _deliverDishTimeoutCtsByStation.Values)
                        {
                                try
                                {
                                        cts.Cancel();
                                        cts.Dispose();
                                }
                                catch
                                {
                                        // ignored
                                }
                        }

                        _deliverDishTimeoutCtsByStation.Clear();
                }

		/// <summary>
		/// Обработчик изменения состояния таверны
		/// </summary>
		private void OnTavernStateChanged(TavernStateChangedSignal signal)
		{
                        // Set first because EnqueueSpawnRequest, the processor loop and
                        // OnVisitorLeaved all read this flag during the loop below.
                        _isTavernOpen = signal.IsOpen;

                        if (signal.IsOpen)
                        {
                                // A fresh token first, then an empty queue and an immediate first
                                // spawn, so requests queued in the loop below start with a clean
                                // schedule.
                                ResetSpawnVisitorsToken();
                                ResetSpawnScheduler();
                        }
                        else
                        {
                                // Cancelling stops a running processor at its next await, and its
                                // finally block does not restart it because the tavern flag is now
                                // false.
                                CancelSpawnVisitorsToken();
                                ResetSpawnScheduler();
                        }
			
			// Находим все станции типа Order
			var orderInteractables = StationInteractable.GetAllOfType(EStationType.Order, _stationsBase);
			
			// When the interactable has no station bound, one is resolved through the Uid mapped
			// from its order id string.
			foreach (var interactable in orderInteractables)
			{
				var station = interactable.Station;
				if (station == null)
				{
					var orderUniqueId = UidMappingService.GetOrCreateUid(interactable.GetOrderUniqueIdString());
					station = _stationFacade.Resolve(orderUniqueId);
				}
				
				// Stations without an OrderStationView are skipped with a warning and receive no
				// state change.
				var stationView = interactable.GetStationView<OrderStationView>();
				if (stationView == null)
				{
					Debug.LogWarning($"[OrderStationHandler] OrderStationView не найден для Order станции {interactable.Name}");
					continue;
				}
				
                                if (signal.IsOpen)
                                {
                                        // On open, an inactive station is activated. An active one
                                        // is reset to waiting for a visitor only if
                                        // CanResetStationOnOpen finds it empty, for example a
                                        // station stuck in WaitingForDish with no visitor and no
                                        // dish in its view.
                                        if (_orderDomain.IsInactive(station))
                                        {
                                                ActivateStation(station, stationView);
                                        }
                                        else if (CanResetStationOnOpen(station, stationView))
                                        {
                                                CancelAcceptOrderTimeout(station.StationId);
                                                CancelDeliverDishTimeout(station.StationId);
                                                _orderDomain.StartWaitingForVisitor(station);
                                                SetStationInteractableState(station, false);
                                                stationView.HideOrderIcon();
                                                stationView.HideHourglassIcon();
                                                stationView.ClearDish();
                                                stationView.ClearVisitor();
                                                EnqueueSpawnRequest(station, stationView);
                                        }
                                }
                                else
                                {
                                        // On close, only stations that CanDeactivateStation
                                        // accepts are deactivated here. Busy stations finish their
                                        // cycle and are deactivated later in OnVisitorLeaved or
                                        // OnEmptyDishPickup.
                                        if (CanDeactivateStation(station, stationView))
                                        {
                                                DeactivateStation(station, stationView);
                                        }
                                }
			}
			
			// One save covers all station changes made in the loop.
			_stationFacade.Save();
		}

                /// <summary>
                /// True only for an active station whose view has no visitor and no dish and that
                /// has no pending cleanup, so a visitor mid-cycle is never cut off by reopening.
                /// </summary>
                private bool CanResetStationOnOpen(IStation station, OrderStationView stationView)
                {
                        if (_orderDomain.IsInactive(station))
                        {
                                return false;
                        }

                        if (stationView.CurrentVisitor != null)
                        {
                                return false;
                        }

                        if (stationView.CurrentDish != null)
                        {
                                return false;
                        }

                        if (_stationsWaitingForCleanup.ContainsKey(station.StationId))
                        {
                                return false;
                        }

                        // Any one of these domain states allows the reset; the inactive case was
                        // already rejected above.
                        return _orderDomain.IsWaitingForVisitor(station)
                               || _orderDomain.IsWaitingForPlayer(station)
                               || _orderDomain.IsWaitingForDish(station)
                               || _orderDomain.IsEating(station)
                               || _orderDomain.IsCleaning(station);
                }

		/// <summary>
		/// IInteractionHandler.Handle
		/// </summary>
		public async Task<bool> Handle(InteractionData interactionData, Characters.Interfaces.ICharacter character, IStation station)
		{
			// Dispatches on the domain state. WaitingForPlayer means accepting the order and
			// WaitingForDish means delivering; a missing view, any other state, or a thrown
			// exception returns false.
			Debug.Log($"[OrderStationHandler] Взаимодействие со станцией {interactionData.Name}");

			var stationView = GetStationView(station);
			if (stationView == null)
			{
				Debug.LogError($"[OrderStationHandler] OrderStationView не найден на станции!");
				return false;
			}

			try
			{
				// WaitingForPlayer → игрок тапает для принятия заказа
				if (_orderDomain.IsWaitingForPlayer(station))
				{
					return await HandleAcceptOrder(station, stationView);
				}
				
				// WaitingForDish → игрок несёт блюдо и кладёт на стол
				if (_orderDomain.IsWaitingForDish(station))
				{
					return await HandleDeliverDish(station, stationView);
				}

                                Debug.LogWarning($"[OrderStationHandler] Станция в неподходящем состоянии для взаимодействия");
                                return false;
                        }
                        catch (Exception ex)
                        {
                                Debug.LogError($"[OrderStationHandler] Ошибка обработки взаимодействия: {ex.Message}\n{ex.StackTrace}");
                                return false;
                        }
                }

                /// <summary>
                /// Ignored while the tavern is closed or when the station cannot take a visitor. A
                /// station already queued is not added twice, but the processor is still ensured to
                /// run.
                /// </summary>
                private void EnqueueSpawnRequest(IStation station, OrderStationView stationView)
                {
                        if (!_isTavernOpen || station == null || stationView == null)
                        {
                                return;
                        }

                        if (!CanSpawnVisitor(station, stationView))
                        {
                                return;
                        }

                        if (_queuedStationIds.Add(station.StationId))
                        {
                                _spawnRequests.Add(new SpawnRequest(station, stationView));
                        }

                        EnsureSpawnQueueProcessorRunning();
                }

                /// <summary>
                /// Starts the loop only if the tavern is open, no loop is running, and a spawn
                /// token exists.
                /// </summary>
                private void EnsureSpawnQueueProcessorRunning()
                {
                        if (!_isTavernOpen || _isSpawnQueueProcessorRunning)
                        {
                                return;
                        }

                        var cancellationToken = GetSpawnVisitorsToken();

                        if (cancellationToken == CancellationToken.None)
                        {
                                return;
                        }

                        RunSpawnQueueProcessor(cancellationToken).Forget();
                }

                /// <summary>
                /// Picks queued requests at random rather than in order. Because the station may
                /// change while the loop waits for the spawn gap, each request is checked both
                /// before and after that wait.
                /// </summary>
                private async UniTaskVoid RunSpawnQueueProcessor(CancellationToken cancellationToken)
                {
                        _isSpawnQueueProcessorRunning = true;

                        try
                        {
                                while (!cancellationToken.IsCancellationRequested)
                                {
                                        // While closed or empty, the loop waits frame by frame
                                        // instead of exiting, so a live token keeps it ready for
                                        // new requests.
                                        if (!_isTavernOpen)
                                        {
                                                await UniTask.Yield(PlayerLoopTiming.Update, cancellationToken);
                                                continue;
                                        }

                                        if (_spawnRequests.Count == 0)
                                        {
                                                await UniTask.Yield(PlayerLoopTiming.Update, cancellationToken);
                                                continue;
                                        }

                                        // The int overload excludes the upper bound, so the index
                                        // runs from 0 to Count-1.
                                        var randomIndex = UnityEngine.Random.Range(0, _spawnRequests.Count);
                                        var request = _spawnRequests[randomIndex];
                                        _spawnRequests.RemoveAt(randomIndex);

                                        // The id leaves the set before the check, so a dropped
                                        // request does not block a later enqueue for the same
                                        // station.
                                        _queuedStationIds.Remove(request.Station.StationId);

                                        if (!CanSpawnVisitor(request.Station, request.StationView))
                                        {
                                                continue;
                                        }

                                        var now = DateTimeOffset.UtcNow;

                                        if (now < _nextSpawnAllowedTime)
                                        {
                                                // The cast truncates, so a remainder under one
                                                // millisecond gives 0 and the delay is skipped.
                                                var remainingMilliseconds = (int)(_nextSpawnAllowedTime - now).TotalMilliseconds;

                                                if (remainingMilliseconds > 0)
                                                {
                                                        await UniTask.Delay(remainingMilliseconds, cancellationToken: cancellationToken);
                                                }
                                        }

                                        // Checked again after the delay, because the tavern may
                                        // have closed or the station changed state in the
                                        // meantime.
                                        if (!_isTavernOpen || !CanSpawnVisitor(request.Station, request.StationView))
                                        {
                                                continue;
                                        }

                                        SpawnVisitor(request.Station, request.StationView);

                                        // The gap is global rather than per station, so it spaces
                                        // out spawns across all order stations.
                                        var nextSpawnInterval = CalculateNextSpawnIntervalSeconds();
                                        _nextSpawnAllowedTime = DateTimeOffset.UtcNow.AddSeconds(nextSpawnInterval);

                                        Debug.Log($"[{nameof(OrderStationHandler)}] Следующий глобальный спавн не раньше чем через {nextSpawnInterval:F1} сек");
                                }
                        }
                        catch (OperationCanceledException)
                        {
                        }
                        finally
                        {
                                // If the loop ended while requests remained, such as when a reopen
                                // queued new requests before an old loop cleared this flag, a new
                                // loop starts with the current token.
                                _isSpawnQueueProcessorRunning = false;

                                if (_isTavernOpen && _spawnRequests.Count > 0)
                                {
                                        EnsureSpawnQueueProcessorRunning();
                                }
                        }
                }

                /// <summary>
                /// True only for a station in WaitingForVisitor with no visitor in its view and
                /// none of the later cycle states reported.
                /// </summary>
                private bool CanSpawnVisitor(IStation station, OrderStationView stationView)
                {
                        if (stationView.CurrentVisitor != null)
                        {
                                return false;
                        }

                        if (!_orderDomain.IsWaitingForVisitor(station))
                        {
                                return false;
                        }

                        if (_orderDomain.IsEating(station)
                            || _orderDomain.IsCleaning(station)
                            || _orderDomain.IsWaitingForPlayer(station)
                            || _orderDomain.IsWaitingForDish(station))
                        {
                                return false;
                        }

                        return true;
                }

                /// <summary>
                /// True only for an inactive station with no pending cleanup and no visitor; any
                /// active domain state returns false.
                /// </summary>
                private bool CanDeactivateStation(IStation station, OrderStationView stationView)
                {
                        if (_stationsWaitingForCleanup.ContainsKey(station.StationId))
                        {
                                return false;
                        }

                        if (_orderDomain.IsWaitingForVisitor(station)
                            || _orderDomain.IsWaitingForPlayer(station)
                            || _orderDomain.IsWaitingForDish(station)
                            || _orderDomain.IsEating(station)
                            || _orderDomain.IsCleaning(station))
                        {
                                return false;
                        }

                        if (stationView.CurrentVisitor != null)
                        {
                                return false;
                        }

                        return _orderDomain.IsInactive(station);
                }

                /// <summary>
                /// The bounds are ordered first, so swapped coefficients still work. With integer
                /// coefficients the int overload excludes its upper bound, and the +1 makes the max
                /// reachable. Example: coefficients 5 and 2 with MinSpawnIntervalSeconds 10 give
                /// min 2 and max 5, so the interval is 12 to 15 seconds.
                /// </summary>
                private float CalculateNextSpawnIntervalSeconds()
                {
                        var minRandom = Mathf.Min(_timings.MinRandomCoefficient, _timings.MaxRandomCoefficient);
                        var maxRandom = Mathf.Max(_timings.MinRandomCoefficient, _timings.MaxRandomCoefficient);
                        var randomPart = UnityEngine.Random.Range(minRandom, maxRandom + 1);

                        return _timings.MinSpawnIntervalSeconds + randomPart;
                }

                /// <summary>
                /// Empties the queue and the id set together and allows an immediate spawn. It does
                /// not touch the processor flag or the token.
                /// </summary>
                private void ResetSpawnScheduler()
                {
                        _spawnRequests.Clear();
                        _queuedStationIds.Clear();
                        _nextSpawnAllowedTime = DateTimeOffset.MinValue;
                }

                private void ActivateStation(IStation station, OrderStationView stationView)
		{
			// The station starts non-interactable and becomes tappable only when a visitor
			// arrives.
			Debug.Log($"[{nameof(OrderStationHandler)}] Активация станции {station.StationId}");
			
			_orderDomain.StartWaitingForVisitor(station);
			SetStationInteractableState(station, false);
			EnqueueSpawnRequest(station, stationView);
		}

		/// <summary>
		/// Деактивация станции (таверна закрылась)
		/// </summary>
		private void DeactivateStation(IStation station, OrderStationView stationView)
		{
			// Timers are cancelled before the domain change so they exit without sending a visitor
			// away from a station that is now inactive.
			Debug.Log($"[{nameof(OrderStationHandler)}] Деактивация станции {station.StationId}");
			
			CancelAcceptOrderTimeout(station.StationId);
			CancelDeliverDishTimeout(station.StationId);
			_orderDomain.Deactivate(station);
			SetStationInteractableState(station, false);

			stationView.HideOrderIcon();
			stationView.HideHourglassIcon();
			stationView.ClearDish();
			stationView.ClearVisitor();
		}

		/// <summary>
		/// Спавнит посетителя на станцию
		/// </summary>
		private void SpawnVisitor(IStation station, OrderStationView stationView)
		{
			try
			{
				// Visitors come from the spawn service's pool; a null result only logs, and the
				// station stays in WaitingForVisitor without a new queue entry.
				var visitorGo = _spawnService.SpawnAtRandomPoint("VisitorsPool");
				if (visitorGo == null)
				{
					Debug.LogError($"[{nameof(OrderStationHandler)}] Не удалось заспавнить посетителя для станции {station.StationId}!");
					return;
				}

				var visitorView = visitorGo.GetComponent<VisitorView>();
				if (visitorView == null)
				{
					Debug.LogError($"[OrderStationHandler] У посетителя {visitorGo.name} нет компонента VisitorView!");
					// An object without VisitorView goes straight back to the pool, and no visitor
					// is bound to the station.
					_spawnService.Despawn(visitorGo);
					return;
				}

				// Связываем посетителя с видом станции
				stationView.SetVisitor(visitorView);
				
				// Устанавливаем позиции для посетителя
				visitorView.SetOrderStationPos(stationView.VisitorSeatPoint);
				// The visitor receives its seat, dish, entrance and exit points from this
				// station's view.
				visitorView.SetDishPos(stationView.DishSpawnPosition);
				visitorView.SetTavernEntrancePos(stationView.TavernEntrancePoint);
				visitorView.SetTavernExitPos(stationView.TavernExitPoint);

				// Подписываемся на событие прихода посетителя
				Action arrivedHandler = null;
				// The handler removes itself, so it runs once per spawn, and a pooled visitor
				// reused later does not report arrival to this station again.
				arrivedHandler = () => {
					visitorView.OnArrivedAtStation -= arrivedHandler;
					OnVisitorArrived(station, stationView, visitorView);
				};
				visitorView.OnArrivedAtStation += arrivedHandler;
			}
			catch (Exception ex)
			{
				Debug.LogError($"[{nameof(OrderStationHandler)}] Ошибка спавна посетителя для станции {station.StationId}: {ex.Message}\n{ex.StackTrace}");
			}
		}

		/// <summary>
		/// Вызывается когда посетитель прибыл на станцию
		/// </summary>
		private void OnVisitorArrived(IStation station, OrderStationView stationView, VisitorView visitorView)
		{
			// The leave handler is attached before the dish is chosen, so the leave path still
			// runs even if dish selection fails below.
			Debug.Log($"[{nameof(OrderStationHandler)}] Посетитель прибыл на станцию {station.StationId}");

			// Подписываемся на событие ухода посетителя
			Action leavedHandler = null;
			leavedHandler = () => {
				visitorView.OnLeavedAtStation -= leavedHandler;
				OnVisitorLeaved(station, stationView, visitorView);
			};
			visitorView.OnLeavedAtStation += leavedHandler;

			// Выбираем случайное блюдо
			var selectedDish = _orderDomain.SelectRandomDish(station);
			// On an empty selection the station is left non-interactable with no timer, and the
			// visitor stays until it raises its leave event.
			if (selectedDish == Uid.Empty)
			{
				Debug.LogError($"[OrderStationHandler] Не удалось выбрать блюдо!");
				SetStationInteractableState(station, false); // Выключаем интерактивность при ошибке
				return;
			}

			Debug.Log($"[{nameof(OrderStationHandler)}] Посетитель выбрал блюдо: {selectedDish}");
			
			// Показываем иконку таймера ожидания (блюдо другой станции)
			if (stationView != null)
			{
				Debug.Log($"[{nameof(OrderStationHandler)}] Вызываем ShowHourglassIcon для станции {station.StationId}, stationView: {stationView.name}");
				stationView.ShowHourglassIcon();
			}
			else
			{
				Debug.LogError($"[{nameof(OrderStationHandler)}] stationView равен null для станции {station.StationId}!");
			}
			// Устанавливаем интерактивность станции (как isInteractable на CharacterClickPointView для посетителей)
			SetStationInteractableState(station, true);
			
			// Запускаем таймер: столько времени посетитель готов ждать принятия заказа
			StartAcceptOrderTimeout(station, stationView, visitorView);
			
			// Saves the dish chosen through the domain together with the station state.
			_stationFacade.Save();
		}

		/// <summary>
		/// Вызывается когда посетитель ушёл
		/// </summary>
		private void OnVisitorLeaved(IStation station, OrderStationView stationView, VisitorView visitorView)
		{
			// The two timers are cancelled before the visitor is despawned, so neither acts on a
			// pooled object.
			Debug.Log($"[{nameof(OrderStationHandler)}] Посетитель покинул станцию {station.StationId}");

			CancelAcceptOrderTimeout(station.StationId);
			CancelDeliverDishTimeout(station.StationId);

			// Возвращаем посетителя в пул
			_spawnService.Despawn(visitorView.gameObject);

			// Очищаем визуал станции
			stationView.ClearVisitor();
			stationView.HideHourglassIcon();
			SetStationInteractableState(station, false); // Выключаем интерактивность (посетитель ушёл, станция неактивна)

                        // Если таверна закрылась — включаем домен в inactive и не перезапускаем спавн
                        if (!_isTavernOpen)
                        {
                                // Closed with a pending cleanup: the station keeps its state so
                                // OnEmptyDishPickup can deactivate it once the empty dish is
                                // picked up.
                                if (_stationsWaitingForCleanup.ContainsKey(station.StationId))
                                {
                                        _stationFacade.Save();
                                        return;
                                }
                                
                                DeactivateStation(station, stationView);
                                _stationFacade.Save();
                                return;
                        }

                        // While open, the next cycle starts here unless an empty dish still waits
                        // for pickup, in which case OnEmptyDishPickup starts it.
                        if (_isTavernOpen && !_stationsWaitingForCleanup.ContainsKey(station.StationId))
                        {
                                _orderDomain.StartWaitingForVisitor(station);
                                SetStationInteractableState(station, false);
                                EnqueueSpawnRequest(station, stationView);
                        }

			_stationFacade.Save();
		}

		/// <summary>
		/// Игрок принимает заказ посетителя
		/// </summary>
		private async Task<bool> HandleAcceptOrder(IStation station, OrderStationView stationView)
		{
			// Stopping the accept timer first keeps it from sending the visitor away between the
			// tap and the state change.
			Debug.Log($"[{nameof(OrderStationHandler)}] Игрок принимает заказ");
			CancelAcceptOrderTimeout(station.StationId);

			// Получаем выбранный заказ (сохранён в domain при выборе)
			var activeProcessId = station.State.ActiveProcessId;

			// Переходим в состояние ожидания приготовления
			_orderDomain.AcceptOrder(station);
			
			// Скрываем иконку таймера ожидания
			stationView.HideHourglassIcon();
			
			// Показываем иконку заказанного блюда
			stationView.ShowOrderIcon(activeProcessId);

			// Запускаем таймер ожидания доставки блюда
			stationView.ShowTimerIcon();
			// The delivery timer is tied to the current visitor; with no visitor in the view,
			// StartDeliverDishTimeout returns and no timer runs.
			StartDeliverDishTimeout(station, stationView, stationView.CurrentVisitor);

			_stationFacade.Save();
			// Yield keeps the Task-based Handle signature; a successful acceptance returns true.
			await Task.Yield();
			return true;
		}

		/// <summary>
		/// Cancels any earlier timer for the station before storing the new source, so the map
		/// holds only the latest timer and the older one's finally block leaves the new entry
		/// alone.
		/// </summary>
		private void StartAcceptOrderTimeout(IStation station, OrderStationView stationView, VisitorView visitorView)
		{
			CancelAcceptOrderTimeout(station.StationId);

			var cts = new CancellationTokenSource();
			_acceptOrderTimeoutCtsByStation[station.StationId] = cts;
			RunAcceptOrderTimeout(station, stationView, visitorView, cts).Forget();
		}

		/// <summary>
		/// Only cancels. Removal from the map and disposal are left to the running timer's finally
		/// block.
		/// </summary>
		private void CancelAcceptOrderTimeout(Uid stationId)
		{
			if (_acceptOrderTimeoutCtsByStation.TryGetValue(stationId, out var cts))
			{
				try
				{
					cts.Cancel();
				}
				catch
				{
					// ignored
				}
			}
		}

                /// <summary>
                /// Without a visitor, no delivery timer starts and any earlier one is left as it
                /// is.
                /// </summary>
                private void StartDeliverDishTimeout(IStation station, OrderStationView stationView, VisitorView visitorView)
                {
                        if (visitorView == null)
                        {
                                return;
                        }

                        CancelDeliverDishTimeout(station.StationId);

                        var cts = new CancellationTokenSource();
                        _deliverDishTimeoutCtsByStation[station.StationId] = cts;
                        RunDeliverDishTimeout(station, stationView, visitorView, cts).Forget();
                }

                private void CancelDeliverDishTimeout(Uid stationId)
		{
			if (_deliverDishTimeoutCtsByStation.TryGetValue(stationId, out var cts))
			{
				try
				{
					cts.Cancel();
				}
				catch
				{
					// ignored
				}
			}
		}

                /// <summary>
                /// Cancels and drops the old source before creating a new one, so a loop holding
                /// the old token stops.
                /// </summary>
                private void ResetSpawnVisitorsToken()
                {
                        CancelSpawnVisitorsToken();
                        _spawnVisitorsCts = new CancellationTokenSource();
                }

                /// <summary>
                /// The field is cleared in finally even if Cancel or Dispose throws, which lets
                /// GetSpawnVisitorsToken report None.
                /// </summary>
                private void CancelSpawnVisitorsToken()
                {
                        try
                        {
                                _spawnVisitorsCts?.Cancel();
                                _spawnVisitorsCts?.Dispose();
                        }
                        catch
                        {
                        }
                        finally
                        {
                                _spawnVisitorsCts = null;
                        }
                }

                /// <summary>
                /// None means that spawning is off.
                /// </summary>
                private CancellationToken GetSpawnVisitorsToken()
                {
                        return _spawnVisitorsCts?.Token ?? CancellationToken.None;
                }

		/// <summary>
		/// Updates the timer fill every frame with unscaled time, so time-scale changes do not
		/// affect it. Example: AcceptOrderTimeoutMs 8000 gives 8 s, and after 2 s the fill is 1 -
		/// 0.25 = 0.75. Returning early for a changed visitor or state skips the leave code; only
		/// the break after the full duration reaches it.
		/// </summary>
		private async UniTaskVoid RunAcceptOrderTimeout(
			IStation station,
			OrderStationView stationView,
			VisitorView visitorView,
			CancellationTokenSource cts)
		{
			try
			{
				var durationMs = _timings.AcceptOrderTimeoutMs;
				var durationSec = durationMs / 1000f;
				var startTime = Time.unscaledTime;

				while (true)
				{
					cts.Token.ThrowIfCancellationRequested();

					if (stationView == null || visitorView == null)
					{
						return;
					}

					// Если посетитель уже не у этой станции — дальше ждать не надо
					if (stationView.CurrentVisitor != visitorView)
					{
						return;
					}

					// Если заказ уже приняли — таймер не нужен
					if (!_orderDomain.IsWaitingForPlayer(station))
					{
						return;
					}

					var elapsedTimeInSeconds = Time.unscaledTime - startTime;
                                        var p01 = Mathf.Clamp01(elapsedTimeInSeconds / durationSec);

                                        // Инвертируем: 1 = полностью заполнен (начало), 0 = пустой (конец)
                                        stationView.SetTimerFill01(1f - p01);

					// Only this break reaches the leave code after the finally block; every return
					// above and the cancellation path skip it.
					if (elapsedTimeInSeconds >= durationSec)
					{
						break;
					}

					// Обновление по кадру: ждём следующий Update
					await UniTask.Yield(PlayerLoopTiming.Update, cts.Token);
				}
			}
			catch (OperationCanceledException)
			{
				return;
			}
			catch (Exception ex)
			{
				Debug.LogError($"[{nameof(OrderStationHandler)}] Ошибка таймера ожидания заказа: {ex.Message}\n{ex.StackTrace}");
				return;
			}
			finally
			{
				try
				{
					// The reference check keeps a newer timer's source, started while this one was
					// ending, in the map.
					if (_acceptOrderTimeoutCtsByStation.TryGetValue(station.StationId, out var current) && current == cts)
					{
						_acceptOrderTimeoutCtsByStation.Remove(station.StationId);
					}
				}
				catch
				{
					// ignored
				}

				try
				{
					cts.Dispose();
				}
				catch
				{
					// ignored
				}
			}

			// Проверка актуальности перед уходом (на всякий случай)
			if (stationView == null || visitorView == null)
			{
				return;
			}

			// Checked once more after the loop, because the tap or the leave path may have run
			// during the last frame.
			if (stationView.CurrentVisitor != visitorView)
			{
				return;
			}

			if (!_orderDomain.IsWaitingForPlayer(station))
			{
				return;
			}

			// Timeout: the station returns to waiting for a visitor, and the visitor heads for the
			// exit without paying or eating. CanSpawnVisitor still rejects the station until
			// OnVisitorLeaved clears the visitor from the view.
			Debug.Log($"[{nameof(OrderStationHandler)}] Таймаут ожидания принятия заказа. Посетитель уходит: {station.StationId}");

			SetStationInteractableState(station, false);
			stationView.HideOrderIcon();
			stationView.HideHourglassIcon();

			// State is saved before the visitor is redirected, so the stored state no longer shows
			// an open order.
			_orderDomain.StartWaitingForVisitor(station);
			_stationFacade.Save();

			visitorView.SetCanPayValue(false);
			visitorView.SetCanEatingValue(false);
			visitorView.SetVisitorState(EVisitorState.GoToExit);
		}

		/// <summary>
		/// Works like the accept-order timer, but uses DeliverDishTimeoutMs and stays alive only
		/// while the domain reports WaitingForDish.
		/// </summary>
		private async UniTaskVoid RunDeliverDishTimeout(
			IStation station,
			OrderStationView stationView,
			VisitorView visitorView,
			CancellationTokenSource cts)
		{
			try
			{
				var durationMs = _timings.DeliverDishTimeoutMs;
				var durationSec = durationMs / 1000f;
				var startTime = Time.unscaledTime;

				while (true)
				{
					cts.Token.ThrowIfCancellationRequested();

					if (stationView == null || visitorView == null)
					{
						return;
					}

					if (stationView.CurrentVisitor != visitorView)
					{
						return;
					}

					if (!_orderDomain.IsWaitingForDish(station))
					{
						return;
					}

					var elapsedTimeInSeconds = Time.unscaledTime - startTime;
                                        var p01 = Mathf.Clamp01(elapsedTimeInSeconds / durationSec);

                                        // Инвертируем: 1 = полностью заполнен (начало), 0 = пустой (конец)
                                        stationView.SetTimerFill01(1f - p01);

					// As in the accept timer, only the full duration reaches the code that sends
					// the visitor away.
					if (elapsedTimeInSeconds >= durationSec)
					{
						break;
					}

					// Обновление по кадру: ждём следующий Update
					await UniTask.Yield(PlayerLoopTiming.Update, cts.Token);
				}
			}
			catch (OperationCanceledException)
			{
				return;
			}
			catch (Exception ex)
			{
				Debug.LogError($"[{nameof(OrderStationHandler)}] Ошибка таймера ожидания доставки блюда: {ex.Message}\n{ex.StackTrace}");
				return;
			}
			finally
			{
				try
				{
					if (_deliverDishTimeoutCtsByStation.TryGetValue(station.StationId, out var current) && current == cts)
					{
						_deliverDishTimeoutCtsByStation.Remove(station.StationId);
					}
				}
				catch
				{
					// ignored
				}

				try
				{
					cts.Dispose();
				}
				catch
				{
					// ignored
				}
			}

			// Проверка актуальности перед уходом (на всякий случай)
			if (stationView == null || visitorView == null)
			{
				return;
			}

			if (stationView.CurrentVisitor != visitorView)
			{
				return;
			}

			if (!_orderDomain.IsWaitingForDish(station))
			{
				return;
			}

			// The visitor leaves unpaid, and the station goes back to waiting for a visitor until
			// the leave path clears it.
			Debug.Log($"[{nameof(OrderStationHandler)}] Таймаут ожидания доставки блюда. Посетитель уходит: {station.StationId}");

			SetStationInteractableState(station, false);
			stationView.HideOrderIcon();
			stationView.HideHourglassIcon();

			_orderDomain.StartWaitingForVisitor(station);
			_stationFacade.Save();

			// Благодарность НЕ выплачивается, т.к. блюдо не доставлено
			visitorView.SetCanPayValue(false);
			visitorView.SetCanEatingValue(false);
			visitorView.SetVisitorState(EVisitorState.GoToExit);
		}

		/// <summary>
		/// Игрок доставляет блюдо на стол посетителя
		/// </summary>
		private async Task<bool> HandleDeliverDish(IStation station, OrderStationView stationView)
		{
			// Проверяем, что игрок держит блюдо
			if (!_playerHeldItemService.HasHeldItem)
			{
				// Two separate checks: the held-item flag, then the nullable held item itself.
				Debug.LogWarning($"[{nameof(OrderStationHandler)}] Игрок ничего не держит");
				return false;
			}

			var heldItem = _playerHeldItemService.HeldItem;
			if (!heldItem.HasValue)
			{
				Debug.LogWarning($"[{nameof(OrderStationHandler)}] Игрок ничего не держит");
				return false;
			}

			var heldUid = heldItem.Value.Uid;

			// Проверяем, что это правильное блюдо
			if (!_orderDomain.DeliverDish(station, heldUid))
			{
				// The domain decides whether the held item matches the order and moves the state
				// on; if it refuses, nothing here is changed and the timer keeps running.
				return false;
			}

			Debug.Log($"[{nameof(OrderStationHandler)}] Игрок доставил блюдо {heldUid}");
			// Cancelled only after the domain accepted the dish, so a wrong dish does not stop the
			// countdown.
			CancelDeliverDishTimeout(station.StationId);

			// Отправляем событие о доставке блюда
			_signalBus.Fire(new OrderDishDeliveredSignal(heldUid, station.StationId));

			// Удаляем блюдо из инвентаря
			var ownerUid = _playerHeldItemService.OwnerInventoryUid;
			var slot = _playerHeldItemService.HeldSlotIndex;
			// One dish leaves the inventory only when both owner and slot are known; the held item
			// is cleared either way.
			if (ownerUid.HasValue && slot.HasValue)
			{
				// Removes exactly one unit of the delivered dish id from the owner's currency
				// inventory.
				_currencyInventoryService.RemoveCurrency(ownerUid.Value, new CurrencyAmount(heldUid, 1));
			}

			// Cleared even when owner or slot is unknown, so the player never keeps holding a
			// delivered dish.
			_playerHeldItemService.ClearHeldItem();

			// Скрываем иконку
			stationView.HideOrderIcon();

			// Спавним префаб блюда на столе (маленькую модель для станции)
			SpawnDish(stationView, heldUid);

			// Включаем трапезу посетителя - отдельная логика от таймера ожидания
			if (stationView.CurrentVisitor != null)
			{
				// Передаем длительность трапезы из таймингов
				stationView.CurrentVisitor.SetEatingDurationS(_timings.EatingDurationMs / 1000f);
				stationView.CurrentVisitor.SetCanEatingValue(true);
			}

			// Обновляем interactable state (блюдо доставлено, ждём завершения трапезы)
			SetStationInteractableState(station, false); // После доставки блюда interactable = false
			// Saves the post-delivery state before the yield, so a failure after this point cannot
			// lose the delivery.
			_stationFacade.Save();
			await Task.Yield();
			return true;
		}

		private void SpawnDish(OrderStationView stationView, Uid dishId)
		{
			try
			{
				// A missing prefab only logs; the delivery still counts and the table simply shows
				// no dish.
				var prefab = _dishPrefabProvider.GetPrefab(dishId);
				if (prefab == null)
				{
					Debug.LogError($"[{nameof(OrderStationHandler)}] Не найден префаб для блюда {dishId}!");
					return;
				}

				// Placed at the dish spawn point with no rotation and no parent; the view keeps
				// the reference for later clearing.
				var dishGo = UnityEngine.Object.Instantiate(prefab, stationView.DishSpawnPosition.position, Quaternion.identity);
				stationView.SetDish(dishGo);
				
				Debug.Log($"[{nameof(OrderStationHandler)}] Блюдо {dishId} размещено на столе");
			}
			catch (Exception ex)
			{
				Debug.LogError($"[OrderStationHandler] Ошибка спавна блюда: {ex.Message}");
			}
		}

		public void ReplaceWithEmptyDish(IStation station, OrderStationView stationView)
		{
			// The served dish is cleared before the empty one is instantiated, so the view holds
			// only one dish object.
			stationView.ClearDish();
			SetStationInteractableState(station, false); // Выключаем интерактивность при замене блюда
			
			try
			{
				var emptyDishPrefab = _dishPrefabProvider.GetEmptyDishPrefab();
				if (emptyDishPrefab == null)
				{
					Debug.LogWarning($"[OrderStationHandler] Префаб пустой посуды не найден");
					return;
				}
				
				var emptyDishGo = UnityEngine.Object.Instantiate(emptyDishPrefab, stationView.DishSpawnPosition.position, Quaternion.identity);
				stationView.SetDish(emptyDishGo);
				
				var itemInteractable = emptyDishGo.GetComponent<ItemInteractable>();
				if (itemInteractable != null)
				{
					// The station is registered for cleanup only when the empty dish can be picked
					// up. Without ItemInteractable nothing waits for a pickup, and the station's
					// next cycle is not started here.
					_stationsWaitingForCleanup[station.StationId] = (station, stationView);
					
					// The handler captures only the station id; the station and view are read back
					// from the cleanup map at pickup.
					itemInteractable.OnPickup += () => OnEmptyDishPickup(station.StationId);
				}
				
				Debug.Log($"[OrderStationHandler] Блюдо заменено на пустую посуду");
			}
			catch (Exception ex)
			{
				Debug.LogError($"[OrderStationHandler] Ошибка замены блюда: {ex.Message}");
			}
		}

		private void OnEmptyDishPickup(Uid stationId)
		{
			Debug.Log($"[{nameof(OrderStationHandler)}] Пустая посуда убрана со станции {stationId}");

			// Acts only while the station is registered, so a repeated pickup event for the same
			// station does nothing.
			if (_stationsWaitingForCleanup.TryGetValue(stationId, out var data))
			{
				_stationsWaitingForCleanup.Remove(stationId);
				// The picked-up object now belongs to the player, so the view only drops its
				// reference instead of destroying it.
				data.stationView.SetDish(null);
				_cleanObjectiveTracker.OnCleanupFinished(stationId);

                                // Open: the next cycle starts. Closed with no visitor: the station
                                // is deactivated. Closed with a visitor still seated: nothing
                                // happens here, and OnVisitorLeaved handles it.
                                if (_isTavernOpen)
                                {
                                        _orderDomain.StartWaitingForVisitor(data.station);
                                        SetStationInteractableState(data.station, false);
                                        EnqueueSpawnRequest(data.station, data.stationView);

                                        _stationFacade.Save();
                                }
                                else if (data.stationView.CurrentVisitor == null)
                                {
                                        DeactivateStation(data.station, data.stationView);
                                        _stationFacade.Save();
                                }
                        }
                }

		/// <summary>
		/// завершение цикла
		/// </summary>
		public void FinishCycleAndRestart(IStation station, OrderStationView stationView)
		{
			// Ends cleaning in the domain and saves, but queues no visitor; OnVisitorLeaved or
			// OnEmptyDishPickup starts the next cycle.
			Debug.Log($"[{nameof(OrderStationHandler)}] Завершение цикла станции {station.StationId}");
			
			_orderDomain.FinishCleaning(station);
			SetStationInteractableState(station, false); // После уборки посуды интерактивность выключается
			
			_stationFacade.Save();
			// Следующий цикл начнётся после OnVisitorLeaved
		}
		/// <summary>
		/// Активирует/деактивирует станцию для взаимодействия через StationInteractable
		/// </summary>
		private void SetStationInteractableState(IStation station, bool isInteractable)
		{
			// Interactivity lives on the StationInteractable matched to the station, not on this
			// handler.
			StationInteractable.SetInteractableState(station, isInteractable);
		}

		/// <summary>
		/// Получает StationView для станции через StationInteractable
		/// </summary>
		private OrderStationView GetStationView(IStation station)
		{
			// Returns null with a warning when no interactable is registered for the station,
			// which makes Handle return false.
			var interactable = StationInteractable.GetByStation(station);
			if (interactable == null)
			{
				Debug.LogWarning($"[{nameof(OrderStationHandler)}] Не найден StationInteractable для станции {station.StationId}");
				return null;
			}
			
			return interactable.GetStationView<OrderStationView>();
		}
	}
}
