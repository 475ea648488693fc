/*
 * Applies quest state changes to Quest objects held by the repository and announces each change on
 * the signal bus. Every mutating method looks the quest up, checks a precondition, calls the
 * matching Quest method, writes the quest back and saves the whole repository, then fires a
 * signal. Progress updates can complete a quest on their own. Completing a quest can in turn
 * activate the next quest in the static quest list when that quest has no giver. Listeners such as
 * QuestTeleportCompletionService react to these signals.
 */
using System.Collections.Generic;
using System.Linq;
using Db.Currencies;
using Db.Quests;
using Db.Weapons;
using Game.Interactables;
using Game.Placeables;
using Game.Quests.Domain;
using Game.Quests.Signals;
using Game.Tavern;
using UnityEngine;
using Zenject;
using Game.Core.Uids;

namespace Game.Quests.Application
{
    /// <summary>
    /// Сервис для управления квестами
    /// </summary>
    public class QuestService : IQuestService
    {
        private readonly IQuestRepository _questRepository;
        private readonly SignalBus _signalBus;
        private readonly IQuestsBase _questsBase;

        public QuestService(
            IQuestRepository questRepository,
            SignalBus signalBus,
            IQuestsBase questsBase)
        {
            _questRepository = questRepository;
            _signalBus = signalBus;
            _questsBase = questsBase;
        }

        public bool ActivateQuest(Uid questId)
        {
            var quest = _questRepository.GetQuest(questId);
            if (quest == null)
            {
                Debug.LogWarning($"[QuestService] Квест {questId} не найден");
                return false;
            }

            // Only an Available quest can be activated. Any other status logs a warning and
            // returns false without saving or signalling.
            if (quest.Status != QuestStatus.Available)
            {
                Debug.LogWarning($"[QuestService] Квест {quest.Name} не доступен для активации (статус: {quest.Status})");
                return false;
            }

            // Every change follows the same order: change the quest in memory, write it back, call
            // SaveAll, then fire the signal. Listeners therefore run after the save.
            quest.Activate();
            _questRepository.AddOrUpdateQuest(quest);
            _questRepository.SaveAll();

            _signalBus.Fire(new QuestActivatedSignal(quest));
            Debug.Log($"[QuestService] Квест '{quest.Name}' активирован");

            return true;
        }

        public bool CompleteQuest(Uid questId)
        {
            var quest = _questRepository.GetQuest(questId);
            if (quest == null)
            {
                Debug.LogWarning($"[QuestService] Квест {questId} не найден");
                return false;
            }

            // No status is checked here. The only gate is that every required objective is
            // complete.
            if (!quest.AreAllRequiredObjectivesCompleted())
            {
                Debug.LogWarning($"[QuestService] Не все обязательные цели квеста '{quest.Name}' выполнены");
                return false;
            }

            quest.Complete();
            _questRepository.AddOrUpdateQuest(quest);
            _questRepository.SaveAll();

            // The completion signal fires before AutoActivateNextQuestIfNeeded runs. Listeners
            // therefore receive QuestCompletedSignal before any QuestActivatedSignal for the next
            // quest.
            _signalBus.Fire(new QuestCompletedSignal(quest));
            Debug.Log($"[QuestService] Квест '{quest.Name}' завершен");

            AutoActivateNextQuestIfNeeded(questId);

            return true;
        }

        private void AutoActivateNextQuestIfNeeded(Uid completedQuestId)
        {
            if (_questsBase == null)
                return;

            var allQuests = _questsBase.GetAllQuests();
            if (allQuests == null || allQuests.Length == 0)
                return;

            // Finds the completed quest in the order returned by GetAllQuests. Example: with [A,
            // B, C], completing A tries B, and completing C stops because C is last. A quest
            // missing from the list leaves currentIndex at -1 and also stops.
            var currentIndex = -1;
            for (var i = 0; i < allQuests.Length; i++)
            {
                if (allQuests[i].questId != completedQuestId)
                    continue;

                currentIndex = i;
                break;
            }

            if (currentIndex < 0 || currentIndex >= allQuests.Length - 1)
                return;

            var nextQuest = allQuests[currentIndex + 1];
            if (nextQuest.questId == Uid.Empty)
                return;

            // A next quest with a giver is left for that giver to start. ActivateQuest still
            // applies its Available check, and its result is only logged.
            if (nextQuest.questGiverId != Uid.Empty)
                return;

            var activated = ActivateQuest(nextQuest.questId);
            Debug.Log($"[QuestService] Авто-старт квеста без квестодателя: {nextQuest.questId}, result={activated}");
        }

        public bool FailQuest(Uid questId, string reason = "")
        {
            var quest = _questRepository.GetQuest(questId);
            if (quest == null)
            {
                Debug.LogWarning($"[QuestService] Квест {questId} не найден");
                return false;
            }

            // Fail and Cancel accept a quest in any status. What the change does is decided by
            // Quest.Fail and Quest.Cancel.
            quest.Fail();
            _questRepository.AddOrUpdateQuest(quest);
            _questRepository.SaveAll();

            _signalBus.Fire(new QuestFailedSignal(quest, reason));
            Debug.Log($"[QuestService] Квест '{quest.Name}' провален. Причина: {reason}");

            return true;
        }

        public bool CancelQuest(Uid questId)
        {
            var quest = _questRepository.GetQuest(questId);
            if (quest == null)
            {
                Debug.LogWarning($"[QuestService] Квест {questId} не найден");
                return false;
            }

            quest.Cancel();
            _questRepository.AddOrUpdateQuest(quest);
            _questRepository.SaveAll();

            _signalBus.Fire(new QuestCancelledSignal(quest));
            Debug.Log($"[QuestService] Квест '{quest.Name}' отменен");

            return true;
        }

        public bool UpdateObjectiveProgress(Uid questId, Uid objectiveId, long progress)
        {
            var quest = _questRepository.GetQuest(questId);
            if (quest == null)
            {
                Debug.LogWarning($"[QuestService] Квест {questId} не найден");
                return false;
            }

            // progress is an absolute value, not a delta. Quests that are not Active or InProgress
            // are ignored without a warning.
            if (quest.Status != QuestStatus.Active && quest.Status != QuestStatus.InProgress)
            {
                return false;
            }

            var objective = quest.GetObjective(objectiveId);
            if (objective == null)
            {
                Debug.LogWarning($"[QuestService] Цель {objectiveId} не найдена в квесте {questId}");
                return false;
            }

            // The old progress and completion flag are captured before the update, so the signal
            // carries both old and new values. ObjectiveCompletedSignal fires only when the
            // objective first becomes completed.
            var previousProgress = objective.CurrentProgress;
            var wasCompleted = objective.IsCompleted;

            quest.UpdateObjectiveProgress(objectiveId, progress);
            _questRepository.AddOrUpdateQuest(quest);
            _questRepository.SaveAll();

            _signalBus.Fire(new ObjectiveProgressUpdatedSignal(questId, objectiveId, previousProgress, objective.CurrentProgress, objective.RequiredProgress));

            if (!wasCompleted && objective.IsCompleted)
            {
                _signalBus.Fire(new ObjectiveCompletedSignal(questId, objective));
                Debug.Log($"[QuestService] Цель '{objective.Description}' (ID: {objective.ObjectiveId}) завершена в квесте '{quest.Name}'");
            }

            // Auto-completion is checked only when the status after the update is InProgress. The
            // method returns true whether or not CompleteQuest succeeds.
            if (quest.Status == QuestStatus.InProgress && quest.AreAllRequiredObjectivesCompleted())
            {
                CompleteQuest(questId);
            }

            return true;
        }

        public bool AddObjectiveProgress(Uid questId, Uid objectiveId, long delta)
        {
            var quest = _questRepository.GetQuest(questId);
            if (quest == null)
                return false;

            var objective = quest.GetObjective(objectiveId);
            if (objective == null)
                return false;

            // Turns the delta into an absolute value: current 3 plus delta 2 passes 5 on, and a
            // negative delta lowers progress. UpdateObjectiveProgress then repeats the lookups and
            // the status check.
            var newProgress = objective.CurrentProgress + delta;
            return UpdateObjectiveProgress(questId, objectiveId, newProgress);
        }

        public Quest GetQuest(Uid questId)
        {
            return _questRepository.GetQuest(questId);
        }

        public IReadOnlyCollection<Quest> GetActiveQuests()
        {
            // Active quests come first, then InProgress ones, copied into a new list.
            return _questRepository.GetQuestsByStatus(QuestStatus.Active)
                .Concat(_questRepository.GetQuestsByStatus(QuestStatus.InProgress))
                .ToList();
        }

        public IReadOnlyCollection<Quest> GetAvailableQuests()
        {
            return _questRepository.GetQuestsByStatus(QuestStatus.Available);
        }

        public IReadOnlyCollection<Quest> GetCompletedQuests()
        {
            return _questRepository.GetQuestsByStatus(QuestStatus.Completed);
        }

        public IReadOnlyCollection<Quest> GetQuestsByStatus(QuestStatus status)
        {
            return _questRepository.GetQuestsByStatus(status);
        }

        public bool CanStartQuest(Uid questId, int playerLevel)
        {
            var quest = _questRepository.GetQuest(questId);
            if (quest == null)
                return false;

            if (quest.Status != QuestStatus.Available)
                return false;

            // Example: a quest that requires level 5 cannot start at level 4 but can at level 5.
            if (playerLevel < quest.RequiredPlayerLevel)
                return false;

            return true;
        }

        public IReadOnlyCollection<Quest> GetQuestsByGiver(Uid questGiverId)
        {
            // Scans every quest in the repository and keeps those whose giver matches.
            return _questRepository.GetAllQuests()
                .Where(q => q.QuestGiverId == questGiverId)
                .ToList();
        }

        /// <summary>
        /// Принудительное сохранение квестов
        /// </summary>
        public void SaveQuests()
        {
            _questRepository.SaveAll();
        }
    }
}
