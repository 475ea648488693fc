/*
 * Keeps three observable quest lists and a selected quest for the quest UI, refilled from
 * IQuestService whenever quest signals arrive. Initialize subscribes to the signals and fills all
 * lists. Activation, completion, failure and cancellation signals refill all three lists, while
 * objective progress refills only the active list. Commands pass straight to the service, so the
 * lists change only when a later signal arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Game.Quests.Application;
using Game.Quests.Domain;
using Game.Quests.Signals;
using UniRx;
using Zenject;

namespace Game.UI.Quests
{
    public class QuestViewModel : IInitializable, IDisposable
    {
        private readonly IQuestService _questService;
        private readonly SignalBus _signalBus;
        private readonly CompositeDisposable _disposables = new();

        /// <summary>
        /// Each refresh replaces the contents wholesale; see UpdateCollection.
        /// </summary>
        public ReactiveCollection<Quest> AvailableQuests { get; } = new();
        public ReactiveCollection<Quest> ActiveQuests { get; } = new();
        public ReactiveCollection<Quest> CompletedQuests { get; } = new();
        /// <summary>
        /// Set only by SelectQuest. Refreshes leave it alone, so it can keep a quest that has moved
        /// to another list or disappeared.
        /// </summary>
        public ReactiveProperty<Quest> SelectedQuest { get; } = new();

        public QuestViewModel(IQuestService questService, SignalBus signalBus)
        {
            _questService = questService;
            _signalBus = signalBus;
        }

        public void Initialize()
        {
            _signalBus.Subscribe<QuestActivatedSignal>(OnQuestActivated);
            _signalBus.Subscribe<QuestCompletedSignal>(OnQuestCompleted);
            _signalBus.Subscribe<QuestFailedSignal>(OnQuestFailed);
            _signalBus.Subscribe<QuestCancelledSignal>(OnQuestCancelled);
            _signalBus.Subscribe<ObjectiveProgressUpdatedSignal>(OnObjectiveProgressUpdated);

            // Filling the lists after subscribing gives the UI data before the first signal
            // arrives.
            RefreshAllQuests();
        }

        public void Dispose()
        {
            _disposables?.Dispose();
            // TryUnsubscribe does not throw for handlers that are not subscribed.
            _signalBus.TryUnsubscribe<QuestActivatedSignal>(OnQuestActivated);
            _signalBus.TryUnsubscribe<QuestCompletedSignal>(OnQuestCompleted);
            _signalBus.TryUnsubscribe<QuestFailedSignal>(OnQuestFailed);
            _signalBus.TryUnsubscribe<QuestCancelledSignal>(OnQuestCancelled);
            _signalBus.TryUnsubscribe<ObjectiveProgressUpdatedSignal>(OnObjectiveProgressUpdated);
        }

        /// <summary>
        /// Does not touch the lists itself; they change only when a quest signal later arrives.
        /// </summary>
        public void ActivateQuest(Core.Uids.Uid questId)
        {
            _questService.ActivateQuest(questId);
        }

        public void CancelQuest(Core.Uids.Uid questId)
        {
            _questService.CancelQuest(questId);
        }

        public void SelectQuest(Quest quest)
        {
            SelectedQuest.Value = quest;
        }

        private void OnQuestActivated(QuestActivatedSignal signal)
        {
            RefreshAllQuests();
        }

        private void OnQuestCompleted(QuestCompletedSignal signal)
        {
            RefreshAllQuests();
        }

        private void OnQuestFailed(QuestFailedSignal signal)
        {
            RefreshAllQuests();
        }

        private void OnQuestCancelled(QuestCancelledSignal signal)
        {
            RefreshAllQuests();
        }

        private void OnObjectiveProgressUpdated(ObjectiveProgressUpdatedSignal signal)
        {
            // Progress changes only the state of active quests, so the other two lists are left as
            // they are.
            RefreshActiveQuests();
        }

        private void RefreshAllQuests()
        {
            RefreshAvailableQuests();
            RefreshActiveQuests();
            RefreshCompletedQuests();
        }

        private void RefreshAvailableQuests()
        {
            // ToList takes a snapshot of the service result before the collection is cleared.
            var available = _questService.GetAvailableQuests().ToList();
            UpdateCollection(AvailableQuests, available);
        }

        private void RefreshActiveQuests()
        {
            var active = _questService.GetActiveQuests().ToList();
            UpdateCollection(ActiveQuests, active);
        }

        private void RefreshCompletedQuests()
        {
            var completed = _questService.GetCompletedQuests().ToList();
            UpdateCollection(CompletedQuests, completed);
        }

        /// <summary>
        /// Clears and then re-adds every quest. Observers therefore receive a reset followed by one
        /// add per quest, even when nothing changed, and must rebuild their views from scratch.
        /// </summary>
        private void UpdateCollection(ReactiveCollection<Quest> collection, List<Quest> newQuests)
        {
            collection.Clear();
            foreach (var quest in newQuests)
            {
                collection.Add(quest);
            }
        }
    }
}
