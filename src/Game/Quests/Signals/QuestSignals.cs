/*
 * Message types that the quest system carries over the signal bus, each set once in its
 * constructor and exposed through getters only. Most carry the affected Quest object itself, so
 * subscribers see its live state rather than a copy taken at fire time. The progress signal
 * carries only ids and numbers, the objective-completed signal carries the objective, and the
 * monster-kill signal is a value struct holding just an id.
 */
using Db.Quests;
using Game.Core.Uids;
using Game.Quests.Domain;

namespace Game.Quests.Signals
{
    /// <summary>Убит враг (для KILL целей)</summary>
    public readonly struct MonsterKilledSignal
    {
        public Uid MonsterId { get; }
        /// <summary>
        /// A struct, so firing it creates no heap object.
        /// </summary>
        public MonsterKilledSignal(Uid monsterId) => MonsterId = monsterId;
    }

    /// <summary>Квест был активирован</summary>
    public class QuestActivatedSignal
    {
        public Quest Quest { get; }

        public QuestActivatedSignal(Quest quest)
        {
            Quest = quest;
        }
    }

    /// <summary>Квест был завершен</summary>
    public class QuestCompletedSignal
    {
        public Quest Quest { get; }

        public QuestCompletedSignal(Quest quest)
        {
            Quest = quest;
        }
    }

    /// <summary>Квест был сбой</summary>
    public class QuestFailedSignal
    {
        public Quest Quest { get; }
        public string Reason { get; }

        /// <summary>
        /// Reason defaults to an empty string when the caller gives none.
        /// </summary>
        public QuestFailedSignal(Quest quest, string reason = "")
        {
            Quest = quest;
            Reason = reason;
        }
    }

    /// <summary>Квест был отменен</summary>
    public class QuestCancelledSignal
    {
        public Quest Quest { get; }

        public QuestCancelledSignal(Quest quest)
        {
            Quest = quest;
        }
    }

    /// <summary>Прогресс цели был обновлен</summary>
    public class ObjectiveProgressUpdatedSignal
    {
        public Uid QuestId { get; }
        public Uid ObjectiveId { get; }
        /// <summary>
        /// Previous and current together let a listener see the step. Example: 2 to 3 of
        /// RequiredProgress 5 is one step, with two still to go.
        /// </summary>
        public long PreviousProgress { get; }
        public long CurrentProgress { get; }
        public long RequiredProgress { get; }
        
        public ObjectiveProgressUpdatedSignal(Uid questId, Uid objectiveId, 
            long previousProgress, long currentProgress, long requiredProgress)
        {
            QuestId = questId;
            ObjectiveId = objectiveId;
            PreviousProgress = previousProgress;
            CurrentProgress = currentProgress;
            RequiredProgress = requiredProgress;
        }
    }

    /// <summary>Цель была выполнена</summary>
    public class ObjectiveCompletedSignal
    {
        public Uid QuestId { get; }
        /// <summary>
        /// The live objective is passed, so handlers read its state as it is when they run.
        /// </summary>
        public QuestObjective Objective { get; }
        
        public ObjectiveCompletedSignal(Uid questId, QuestObjective objective)
        {
            QuestId = questId;
            Objective = objective;
        }
    }

    /// <summary>Награда за квест была выдана</summary>
    public class QuestRewardsGivenSignal
    {
        /// <summary>
        /// Fired only after every reward attempted in that payout succeeded.
        /// </summary>
        public Quest Quest { get; }
        
        public QuestRewardsGivenSignal(Quest quest)
        {
            Quest = quest;
        }
    }

    /// <summary>Квест доступен для взятия</summary>
    public class QuestAvailableSignal
    {
        public Quest Quest { get; }
        
        public QuestAvailableSignal(Quest quest)
        {
            Quest = quest;
        }
    }
}
