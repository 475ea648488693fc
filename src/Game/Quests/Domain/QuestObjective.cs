/*
 * One objective of a quest. It holds a target id, a hint telling the runtime marker resolver what
 * to look for, a type, a required amount and the current progress with a completed flag. Progress
 * can be set as an absolute value or added as a delta, and reaching the required amount marks the
 * objective completed.
 */
using System;
using Db.Quests;
using Game.Core.Uids;

namespace Game.Quests.Domain
{
    public class QuestObjective
    {
        // Прямые свойства
        public Uid ObjectiveId { get; }
        public Uid TargetId { get; }
        public MarkerRuntimeTargetType MarkerRuntimeTarget { get; }
        public string Description { get; }
        public ObjectiveType Type { get; }
        public long RequiredProgress { get; }

        // Изменяемое состояние
        public long CurrentProgress { get; set; }
        public bool IsCompleted { get; set; }

        public QuestObjective(
            Uid objectiveId,
            Uid targetId,
            MarkerRuntimeTargetType markerRuntimeTarget,
            string description,
            ObjectiveType type,
            long requiredProgress)
        {
            ObjectiveId = objectiveId;
            TargetId = targetId;
            MarkerRuntimeTarget = markerRuntimeTarget;
            Description = description;
            Type = type;
            RequiredProgress = requiredProgress;

            CurrentProgress = 0;
            IsCompleted = false;
        }

        /// <summary>
        /// Обновить прогресс цели
        /// </summary>
        public void UpdateProgress(long progress)
        {
            // Stored as given, without clamping, so progress may exceed RequiredProgress or go
            // negative.
            CurrentProgress = progress;

            // Completion latches. Example: with required 3, progress 3 completes the objective,
            // and a later update to 1 leaves it completed; only Reset or a direct set clears it.
            if (CurrentProgress >= RequiredProgress)
            {
                IsCompleted = true;
            }
        }

        /// <summary>
        /// Добавить прогресс к текущему значению
        /// </summary>
        public void AddProgress(long delta)
        {
            // Routing the delta through UpdateProgress keeps the completion check in one place.
            UpdateProgress(CurrentProgress + delta);
        }

        /// <summary>
        /// Получить процент выполнения цели
        /// </summary>
        public float GetProgressPercent()
        {
            // Zero required reads as 100% and avoids division by zero. IsCompleted is still false
            // until UpdateProgress runs, which then completes it since 0 >= 0.
            if (RequiredProgress == 0)
                return 1f;

            return (float)CurrentProgress / RequiredProgress;
        }

        /// <summary>
        /// Сбросить цель к начальному состоянию
        /// </summary>
        public void Reset()
        {
            CurrentProgress = 0;
            IsCompleted = false;
        }
    }
}
