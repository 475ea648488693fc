/*
 * Advances Placeable objectives. When a PlaceablePlacedSignal carries a currency Uid, each
 * unfinished Placeable objective in the active quests that targets that currency gains one unit of
 * progress.
 */
using System;
using Game.Core.Uids;
using Game.Quests.Application;
using Game.Quests.Domain;
using UnityEngine;
using Zenject;
using System.Linq;
using Game.Placeables.Signals;

namespace Game.Quests.Trackers
{
    /// <summary>
    /// Трекер целей Placeable - подписан на сигнал PlaceablePlacedSignal
    /// </summary>
    public sealed class PlaceableObjectiveTracker : IInitializable, IDisposable
    {
        private readonly IQuestService _questService;
        private readonly SignalBus _signalBus;

        public PlaceableObjectiveTracker(
            IQuestService questService,
            SignalBus signalBus)
        {
            _questService = questService;
            _signalBus = signalBus;
        }

        public void Initialize()
        {
            _signalBus.Subscribe<PlaceablePlacedSignal>(OnPlaceablePlaced);
        }

        public void Dispose()
        {
            // Removes the subscription made in Initialize; TryUnsubscribe accepts a handler that
            // was never added.
            _signalBus.TryUnsubscribe<PlaceablePlacedSignal>(OnPlaceablePlaced);
        }

        private void OnPlaceablePlaced(PlaceablePlacedSignal signal)
        {
            // Проверяем только если передан Uid валюты
            if (signal.CurrencyId == Uid.Empty)
            {
                // Placements reported without a currency Uid cannot match any objective target, so
                // they are skipped.
                return;
            }

            var activeQuests = _questService.GetActiveQuests();
            foreach (var quest in activeQuests)
            {
                var placeableObjectives = quest.Objectives.Where(o => 
                    o.Type == Db.Quests.ObjectiveType.Placeable && 
                    o.TargetId == signal.CurrencyId &&
                    !o.IsCompleted);

                foreach (var objective in placeableObjectives)
                {
                    // One placement adds exactly 1, so an objective that needs three placements of
                    // the same currency needs three signals.
                    _questService.AddObjectiveProgress(quest.QuestId, objective.ObjectiveId, 1);
                }
            }
        }
    }
}
