/*
 * Turns quest completion into teleport requests. On each QuestCompletedSignal it looks up the
 * quest's static data and fires one TeleportRequestSignal per Teleport completion action, in array
 * order.
 */
using Db.Quests;
using Game.Quests.Signals;
using Game.Teleport.Signals;
using UnityEngine;
using Zenject;

namespace Game.Quests.Application
{
    public class QuestTeleportCompletionService
    {
        private const string LogPrefix = "[QuestTeleportCompletionService]";

        private readonly SignalBus _signalBus;
        private readonly IQuestsBase _questsBase;

        public QuestTeleportCompletionService(
            SignalBus signalBus,
            IQuestsBase questsBase)
        {
            _signalBus = signalBus;
            _questsBase = questsBase;

            // The subscription is made in the constructor, so only completions fired after
            // construction are handled.
            _signalBus.Subscribe<QuestCompletedSignal>(OnQuestCompleted);
        }

        private void OnQuestCompleted(QuestCompletedSignal signal)
        {
            var questData = _questsBase.GetQuest(signal.Quest.QuestId);
            // A quest with no static data or no completion actions produces no teleport.
            if (questData?.completionActions == null
                || questData.completionActions.Length == 0)
                return;

            for (int i = 0; i < questData.completionActions.Length; i++)
            {
                var action = questData.completionActions[i];
                // Null entries and non-teleport actions are skipped. A Teleport action whose
                // destination is None is logged and skipped, and the quest's other actions still
                // run.
                if (action == null || action.type != CompletionActionType.Teleport)
                    continue;
                if (action.eTeleportDestination == Db.Teleport.ETeleportLocationId.None)
                {
                    Debug.LogWarning(
                        $"{LogPrefix} Пустая точка телепорта для квеста {questData.questId}");
                    continue;
                }

                _signalBus.Fire(new TeleportRequestSignal(
                    action.teleportTargetKind,
                    action.teleportTargetUid,
                    action.teleportPersistentSceneId,
                    action.eTeleportDestination,
                    action.teleportPersistAfterTeleport));
            }
        }
    }
}
