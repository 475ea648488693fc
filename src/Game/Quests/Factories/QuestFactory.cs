/*
 * Builds Quest domain objects from database definitions, either fresh or with saved state laid
 * over them. CreateQuestFromSave first builds a fresh quest, so objectives and rewards always come
 * from the current definition. It then copies status, times and per-objective progress from the
 * save, matching objectives by id. Saved objectives missing from the definition are logged and
 * dropped, and objectives absent from the save keep their fresh state.
 */
using System.Collections.Generic;
using System.Linq;
using Db.Quests;
using Core.SaveSystem;
using Game.Quests.Domain;
using UnityEngine;

namespace Game.Quests.Factories
{
    /// <summary>
    /// Реализация фабрики для создания квестов
    /// </summary>
    public class QuestFactory : IQuestFactory
    {
        /// <summary>
        /// Создать новый квест из данных базы данных
        /// </summary>
        public Quest CreateQuest(QuestDefinitionVo definition)
        {
            // Создаем цели
            List<QuestObjective> objectives = definition.objectives.Select(CreateObjective).ToList();

            // Создаем награды
            List<QuestReward> rewards = definition.rewards.Select(CreateReward).ToList();

            // The new quest starts Available with zeroed times, and the definition's showMarker is
            // carried over.
            return new Quest(
                definition.questId,
                definition.name,
                definition.description,
                definition.type,
                definition.requiredPlayerLevel,
                definition.questGiverId,
                objectives,
                rewards, 
                definition.showMarker);
        }

        /// <summary>
        /// Создать квест из сохраненных данных
        /// </summary>
        public Quest CreateQuestFromSave(QuestDefinitionVo definition, QuestSaveData saveData)
        {
            // Создаем базовый квест из определения
            Quest quest = CreateQuest(definition);
            
            // Восстанавливаем статус
            quest.Status = (QuestStatus)saveData.status;
            // Status and times are assigned through the setters, not through Activate or Complete,
            // so a saved Completed quest stays Completed with its original stamps.
            quest.StartTimeMs = saveData.startTimeMs;
            quest.CompletionTimeMs = saveData.completionTimeMs;
            
            // Восстанавливаем прогресс целей
            foreach (ObjectiveSaveData objectiveSave in saveData.objectives)
            {
                QuestObjective objective = quest.GetObjective(objectiveSave.objectiveId);
                if (objective != null)
                {
                    // Fields are set directly rather than through UpdateProgress, so the saved
                    // completed flag wins. Example: saved progress 2 with isCompleted true stays
                    // completed even when 5 is required.
                    objective.CurrentProgress = objectiveSave.currentProgress;
                    objective.IsCompleted = objectiveSave.isCompleted;
                }
                else
                {
                    Debug.LogWarning($"[QuestFactory] Не найдена цель {objectiveSave.objectiveId} в квесте {quest.QuestId}");
                }
            }

            return quest;
        }

        /// <summary>
        /// Создать цель из данных базы данных
        /// </summary>
        public QuestObjective CreateObjective(ObjectiveDefinitionData data)
        {
            // Every objective starts at zero progress and not completed; only restored saves
            // change that.
            return new QuestObjective(
                data.objectiveId,
                data.targetId,
                data.markerRuntimeTarget,
                data.description,
                data.type,
                data.requiredProgress
            );
        }

        /// <summary>
        /// Создать награду из данных базы данных
        /// </summary>
        public QuestReward CreateReward(RewardDefinitionData data)
        {
            // Each reward starts not given, including after a load, because the save record
            // carries no reward flags.
            return new QuestReward(
                data.type,
                data.rewardId,
                data.amount
            );
        }
    }
}
