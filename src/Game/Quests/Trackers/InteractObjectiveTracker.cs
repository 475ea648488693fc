/*
 * On each InteractCompletedSignal, adds one unit of progress to every unfinished Interact
 * objective in the active quests whose target matches the signal's target Uid. The subscription
 * lasts from Initialize to Dispose.
 */
using System;
using Game.Core.Uids;
using Game.Interactables.Signals;
using Game.Quests.Application;
using Zenject;
using System.Linq;

namespace Game.Quests.Trackers
{
    /// <summary>
    /// Трекер целей взаимодействия по Uid цели взаимодействия.
    /// </summary>
    public sealed class InteractObjectiveTracker : IInitializable, IDisposable
    {
        private readonly IQuestService _questService;
        private readonly SignalBus _signalBus;

        public InteractObjectiveTracker(IQuestService questService, SignalBus signalBus)
        {
            _questService = questService;
            _signalBus = signalBus;
        }

        public void Initialize()
        {
            _signalBus.Subscribe<InteractCompletedSignal>(OnInteractCompleted);
        }

        public void Dispose()
        {
            _signalBus.TryUnsubscribe<InteractCompletedSignal>(OnInteractCompleted);
        }

        private void OnInteractCompleted(InteractCompletedSignal signal)
        {
            var targetUid = signal.TargetUid;
            // A default target Uid has nothing to match, so the signal is ignored.
            if (targetUid == default)
            {
                return;
            }

            var activeQuests = _questService.GetActiveQuests();
            foreach (var quest in activeQuests)
            {
                // Several objectives in one quest may share the same target, and each of them is
                // advanced.
                var objectives = quest.Objectives.Where(o =>
                    o.Type == Db.Quests.ObjectiveType.Interact &&
                    o.TargetId == targetUid &&
                    !o.IsCompleted);

                foreach (var objective in objectives)
                {
                    _questService.AddObjectiveProgress(quest.QuestId, objective.ObjectiveId, 1);
                }
            }
        }
    }
}
