/*
 * Turns MonsterKilledSignal into quest progress. Each kill of a monster with a non-empty Uid adds
 * one unit to every unfinished Kill objective, across all active quests, whose target is that
 * monster Uid. The handler is attached in Initialize and detached in Dispose.
 */
using System;
using Game.Core.Uids;
using Game.Quests.Application;
using UnityEngine;
using Zenject;
using System.Linq;
using Game.Quests.Signals;

namespace Game.Quests.Trackers
{
    /// <summary>
    /// Трекер целей Kill - подписан на сигнал MonsterKilledSignal
    /// </summary>
    public class KillObjectiveTracker : IInitializable, IDisposable
    {
        private readonly IQuestService _questService;
        private readonly SignalBus _signalBus;

        public KillObjectiveTracker(
            IQuestService questService,
            SignalBus signalBus)
        {
            _questService = questService;
            _signalBus = signalBus;
        }

        public void Initialize()
        {
            _signalBus.Subscribe<MonsterKilledSignal>(OnMonsterKilledSignal);
            Debug.Log("[KillObjectiveTracker] Инициализирован (подписка на события боевой системы)");
        }

        public void Dispose()
        {
            // TryUnsubscribe does not throw when the handler was never subscribed, so Dispose does
            // no harm even if Initialize did not run.
            _signalBus.TryUnsubscribe<MonsterKilledSignal>(OnMonsterKilledSignal);
        }

        private void OnMonsterKilledSignal(MonsterKilledSignal signal)
        {
            if (signal.MonsterId == Uid.Empty)
            {
                return;
            }

            // Each signal counts as exactly one kill, so progress for N kills takes N signals.
            OnMonsterKilled(signal.MonsterId);
        }

        private void OnMonsterKilled(Uid monsterId)
        {
            // Автоматически обновляем прогресс квестов при убийстве монстров
            var activeQuests = _questService.GetActiveQuests();
            foreach (var quest in activeQuests)
            {
                var killObjectives = quest.Objectives.Where(o => 
                    o.Type == Db.Quests.ObjectiveType.Kill && 
                    o.TargetId == monsterId &&
                    !o.IsCompleted);

                foreach (var objective in killObjectives)
                {
                    // Objectives that are already completed are filtered out above, so further
                    // kills of the same monster stop adding to them.
                    _questService.AddObjectiveProgress(quest.QuestId, objective.ObjectiveId, 1);
                    Debug.Log($"[KillObjectiveTracker] Убит монстр {monsterId}, прогресс квеста '{quest.Name}' обновлен");
                }
            }
        }
    }
}
