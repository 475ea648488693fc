/*
 * Advances Cook objectives of active quests when a DishCookedSignal arrives. The signal handler
 * normalises the count and looks up the dish's currency Uid in the dish menu. OnDishCooked then
 * adds that count to each unfinished Cook objective whose target is either the dish Uid or that
 * currency Uid. The subscription is made in Initialize and removed in Dispose.
 */
using System;
using Game.Core.Uids;
using Game.Quests.Application;
using UnityEngine;
using Zenject;
using System.Linq;
using Db.DishMenu;
using Game.Stations.Signals;

namespace Game.Quests.Trackers
{
    /// <summary>
    /// Трекер целей Cook - подписан на сигнал DishCookedSignal
    /// </summary>
    public class CookObjectiveTracker : IInitializable, IDisposable
    {
        private readonly IQuestService _questService;
        private readonly SignalBus _signalBus;
        private readonly IDishMenuBase _dishMenuBase;

        public CookObjectiveTracker(
            IQuestService questService,
            SignalBus signalBus,
            IDishMenuBase dishMenuBase)
        {
            _questService = questService;
            _signalBus = signalBus;
            _dishMenuBase = dishMenuBase;
        }

        public void Initialize()
        {
            _signalBus.Subscribe<DishCookedSignal>(OnDishCookedSignal);
            Debug.Log("[CookObjectiveTracker] Инициализирован (подписка на события станций готовки)");
        }

        public void Dispose()
        {
            _signalBus.TryUnsubscribe<DishCookedSignal>(OnDishCookedSignal);
        }

        private void OnDishCookedSignal(DishCookedSignal signal)
        {
            if (signal.DishId == Uid.Empty)
            {
                return;
            }

            // A zero or negative count is treated as one dish; for example, Count = 0 gives 1,
            // while Count = 3 stays 3.
            int countCooked = signal.Count <= 0 ? 1 : signal.Count;
            var dishVo = _dishMenuBase?.GetDish(signal.DishId);
            // Falls back to Uid.Empty when the menu is absent, the dish is unknown or its id is
            // empty, which turns off currency matching below.
            Uid dishCurrencyId = dishVo == null || dishVo.id == Uid.Empty
                ? Uid.Empty
                : dishVo.dishCurrencyId;
            OnDishCooked(signal.DishId, dishCurrencyId, countCooked);
        }

        private void OnDishCooked(Uid dishId, Uid dishCurrencyId, int count)
        {
            // Автоматически обновляем прогресс квестов при приготовлении блюд
            // Цель совпадает либо по id блюда, либо по его валюте
            var activeQuests = _questService.GetActiveQuests();
            foreach (var quest in activeQuests)
            {
                var cookObjectives = quest.Objectives.Where(o => 
                    o.Type == Db.Quests.ObjectiveType.Cook &&
                    !o.IsCompleted &&
                    (o.TargetId == dishId || (dishCurrencyId != Uid.Empty && o.TargetId == dishCurrencyId)));

                foreach (var objective in cookObjectives)
                {
                    _questService.AddObjectiveProgress(quest.QuestId, objective.ObjectiveId, count);
                    Debug.Log($"[CookObjectiveTracker] Приготовлено блюдо {dishId} x{count}, прогресс квеста '{quest.Name}' обновлен");
                }
            }
        }
    }
}
