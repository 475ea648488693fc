/*
 * Holds one quest's fixed data from its definition and its changing run state: status, start and
 * completion times in Unix milliseconds, objectives and rewards. Status moves through guarded
 * methods. Activate works only from Available, while Complete, Fail and Cancel work only from
 * Active or InProgress and stamp the completion time; from any other status they do nothing.
 * UpdateObjectiveProgress moves Active to InProgress on the first positive progress. Status and
 * times also have public setters, which the factory uses when restoring a save, so those writes
 * skip the guards.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Db.Quests;
using Game.Core.Uids;

namespace Game.Quests.Domain
{
    public class Quest
    {
        // Прямые свойства
        public Uid QuestId { get; }
        public string Name { get; }
        public string Description { get; }
        public QuestType Type { get; }
        public int RequiredPlayerLevel { get; }
        public Uid QuestGiverId { get; }
        public bool ShowMarker { get; }

        // Изменяемое состояние
        public QuestStatus Status { get; set; }
        /// <summary>
        /// Zero means not yet started; set by Activate and cleared by Reset.
        /// </summary>
        public long StartTimeMs { get; set; }
        public long CompletionTimeMs { get; set; }

        // Композиционные свойства
        public List<QuestObjective> Objectives { get; }
        public List<QuestReward> Rewards { get; }

        public Quest(
            Uid questId,
            string name,
            string description,
            QuestType type,
            int requiredPlayerLevel,
            Uid questGiverId,
            List<QuestObjective> objectives,
            List<QuestReward> rewards,
            bool showMarker = true)
        {
            QuestId = questId;
            Name = name;
            Description = description;
            Type = type;
            RequiredPlayerLevel = requiredPlayerLevel;
            QuestGiverId = questGiverId;
            ShowMarker = showMarker;

            // Null lists become empty ones so callers can iterate without checks. Non-null lists
            // are kept as passed, not copied.
            Objectives = objectives ?? new List<QuestObjective>();
            Rewards = rewards ?? new List<QuestReward>();

            // A new quest always starts Available with zeroed times, whatever its definition.
            Status = QuestStatus.Available;
            StartTimeMs = 0;
            CompletionTimeMs = 0;
        }

        // Методы для изменения состояния
        public void Activate()
        {
            // Activating a quest that is already active does nothing, so its original start time
            // is kept.
            if (Status != QuestStatus.Available)
                return;

            Status = QuestStatus.Active;
            StartTimeMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public void Complete()
        {
            // Only a running quest can complete, so a second Complete call keeps the first
            // completion time.
            if (Status != QuestStatus.Active && Status != QuestStatus.InProgress)
                return;

            Status = QuestStatus.Completed;
            CompletionTimeMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public void Fail()
        {
            if (Status != QuestStatus.Active && Status != QuestStatus.InProgress)
                return;

            Status = QuestStatus.Failed;
            CompletionTimeMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public void Cancel()
        {
            if (Status != QuestStatus.Active && Status != QuestStatus.InProgress)
                return;

            Status = QuestStatus.Cancelled;
            CompletionTimeMs = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public QuestObjective GetObjective(Uid objectiveId)
        {
            // Returns null for an unknown id; if two objectives share an id, the first in list
            // order is used.
            return Objectives.FirstOrDefault(o => o.ObjectiveId == objectiveId);
        }

        /// <summary>
        /// Обновить прогресс цели
        /// </summary>
        /// <param name="objectiveId">ID цели</param>
        /// <param name="progress">Новый прогресс</param>
        /// <returns>Успешно ли обновлено</returns>
        public bool UpdateObjectiveProgress(Uid objectiveId, long progress)
        {
            QuestObjective objective = GetObjective(objectiveId);
            if (objective == null)
                return false;

            // The value is the new absolute progress, not an increment.
            objective.UpdateProgress(progress);

            // Если квест был активен и мы начали делать цели - переходим в InProgress
            if (Status == QuestStatus.Active && objective.CurrentProgress > 0)
            {
                // Example: an Active quest updated to progress 0 stays Active, while progress 1
                // moves it to InProgress. Finishing every objective does not complete the quest;
                // that needs a separate Complete call.
                Status = QuestStatus.InProgress;
            }

            return true;
        }

        /// <summary>
        /// Проверить, все ли обязательные цели выполнены
        /// </summary>
        public bool AreAllRequiredObjectivesCompleted()
        {
            // All returns true for an empty objective list, so a quest with no objectives counts
            // as fully done here.
            return Objectives.All(o => o.IsCompleted);
        }

        /// <summary>
        /// Проверить, все ли цели выполнены
        /// </summary>
        public bool AreAllObjectivesCompleted()
        {
            return Objectives.All(o => o.IsCompleted);
        }

        /// <summary>
        /// Получить общий процент выполнения квеста
        /// </summary>
        public float GetOverallProgress()
        {
            // An empty list yields 0, even though the completion checks above report true for it.
            if (Objectives.Count == 0)
                return 0;

            // This is an equal-weight average of fractions, not a percentage. Example: objectives
            // at 1 of 2 and 3 of 3 give (0.5 + 1) / 2 = 0.75. Progress above the required amount
            // can push it past 1.
            return Objectives.Sum(o => o.GetProgressPercent()) / Objectives.Count;
        }

        /// <summary>
        /// Получить количество выполненных целей
        /// </summary>
        public (int completed, int total) GetObjectivesCount()
        {
            var completed = Objectives.Count(o => o.IsCompleted);
            return (completed, Objectives.Count);
        }

        /// <summary>
        /// Сбросить квест к начальному состоянию
        /// </summary>
        public void Reset()
        {
            // Resetting also clears every reward's given flag, so the reward service will pay a
            // reset quest's rewards again after it completes.
            Status = QuestStatus.Available;
            StartTimeMs = 0;
            CompletionTimeMs = 0;

            foreach (QuestObjective objective in Objectives)
            {
                objective.Reset();
            }

            foreach (QuestReward reward in Rewards)
            {
                reward.IsGiven = false;
            }
        }
    }
}
