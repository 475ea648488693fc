/*
 * Adds one unit of progress to every unfinished Clean objective, in each active quest, whose
 * target matches a station Uid passed to OnCleanupFinished. Initialize only writes a log line, so
 * progress comes solely from callers of OnCleanupFinished.
 */
using Game.Core.Uids;
using Game.Quests.Application;
using UnityEngine;
using Zenject;

namespace Game.Quests.Trackers
{
    /// <summary>
    /// Трекер целей Clean
    /// </summary>
    public class CleanObjectiveTracker : IInitializable
    {
        private readonly IQuestService _questService;
        private readonly SignalBus _signalBus;

        public CleanObjectiveTracker(
            IQuestService questService,
            SignalBus signalBus)
        {
            _questService = questService;
            _signalBus = signalBus;
        }

        public void Initialize()
        {
            Debug.Log("[CleanObjectiveTracker] Инициализирован (подписка на события уборки)");
        }

        /// <summary>
        /// Scans all objectives of every active quest, so one finished station can advance several
        /// quests, and several objectives within the same quest, in a single call.
        /// </summary>
        private void OnCleaningCompleted(Core.Uids.Uid stationId)
        {
            // Автоматически обновляем прогресс квестов при завершении уборки
            var activeQuests = _questService.GetActiveQuests();
            foreach (var quest in activeQuests)
            {
                var cleanObjectives = quest.Objectives;
                foreach (var objective in cleanObjectives)
                {
                    // Обрабатываем целевые объекты Clean, если целевая станция совпадает и цель еще не завершена
                    if (objective.Type == Db.Quests.ObjectiveType.Clean &&
                        objective.TargetId == stationId &&
                        !objective.IsCompleted)
                    {
                        // Progress grows by a fixed 1 per call. Completed objectives are skipped
                        // by the check above, so repeated calls for the same station do not add to
                        // them.
                        _questService.AddObjectiveProgress(quest.QuestId, objective.ObjectiveId, 1);
                        Debug.Log($"[CleanObjectiveTracker] Завершена уборка станции {stationId}, прогресс квеста '{quest.Name}' обновлен");
                    }
                }
            }
        }

        /// <summary>
        /// Вызывается при завершении уборки станции
        /// </summary>
        public void OnCleanupFinished(Core.Uids.Uid stationId)
        {
            OnCleaningCompleted(stationId);
        }
    }
}
