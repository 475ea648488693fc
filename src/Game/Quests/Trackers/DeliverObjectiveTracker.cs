/*
 * Listens for OrderDishDeliveredSignal. For each delivery that carries a dish currency Uid, it
 * adds one unit of progress to every unfinished Deliver objective in the active quests whose
 * target equals that currency Uid. It subscribes in Initialize and unsubscribes in Dispose.
 */
using System;
using Game.Core.Uids;
using Game.Quests.Application;
using UnityEngine;
using Zenject;
using System.Linq;
using Game.Stations.Signals;

namespace Game.Quests.Trackers
{
    /// <summary>
    /// Трекер целей Deliver - подписан на сигнал OrderDishDeliveredSignal
    /// </summary>
    public class DeliverObjectiveTracker : IInitializable, IDisposable
    {
        private readonly IQuestService _questService;
        private readonly SignalBus _signalBus;

        public DeliverObjectiveTracker(
            IQuestService questService,
            SignalBus signalBus)
        {
            _questService = questService;
            _signalBus = signalBus;
        }

        public void Initialize()
        {
            _signalBus.Subscribe<OrderDishDeliveredSignal>(OnOrderDishDelivered);
            Debug.Log("[DeliverObjectiveTracker] Инициализирован (подписка на события станций)");
        }

        public void Dispose()
        {
            _signalBus.TryUnsubscribe<OrderDishDeliveredSignal>(OnOrderDishDelivered);
        }

        private void OnOrderDishDelivered(OrderDishDeliveredSignal signal)
        {
            // Deliveries without a dish currency are dropped, because Deliver objectives are
            // matched on the currency Uid.
            if (signal.DishCurrencyId == Uid.Empty)
            {
                return;
            }

            // Each signal stands for a single delivered item, so the amount is fixed at 1.
            UpdateDeliverObjectives(signal.DishCurrencyId, 1);
        }

        /// <summary>
        /// The amount is added as given to each matching objective, and one signal can advance the
        /// same target in several quests.
        /// </summary>
        private void UpdateDeliverObjectives(Uid itemId, long amount)
        {
            // Автоматически обновляем прогресс квестов при доставке предметов
            var activeQuests = _questService.GetActiveQuests();
            foreach (var quest in activeQuests)
            {
                var deliverObjectives = quest.Objectives.Where(o => 
                    o.Type == Db.Quests.ObjectiveType.Deliver &&
                    o.TargetId == itemId &&
                    !o.IsCompleted);

                foreach (var objective in deliverObjectives)
                {
                    _questService.AddObjectiveProgress(quest.QuestId, objective.ObjectiveId, amount);
                    Debug.Log($"[DeliverObjectiveTracker] Доставлено {amount} предметов {itemId}, прогресс квеста '{quest.Name}' обновлен");
                }
            }
        }
    }
}
