/*
 * Advances talk objectives when dialogs end. Initialize subscribes to the signal bus. Each
 * DialogEndedSignal with a non-empty speaker id then adds one progress, through the quest service,
 * to every uncompleted Talk objective that targets that speaker in every active quest.
 * OnTalkedToNpc runs the same path without a signal, and Dispose removes both handlers.
 */
using System.Linq;
using Core.SaveSystem;
using Db.Quests;
using Game.Core.Uids;
using Game.Dialogs.Signals;
using Game.Quests.Application;
using Game.Quests.Domain;
using UnityEngine;
using Zenject;

namespace Game.Quests.Trackers
{
    // Отслеживает выполнение TALK целей
    // Подписывается на DialogEndedSignal и обновляет прогресс TALK целей
    public class TalkObjectiveTracker : IInitializable, System.IDisposable
    {
        private readonly IQuestService _questService;
        private readonly SignalBus _signalBus;

        public TalkObjectiveTracker(IQuestService questService, SignalBus signalBus)
        {
            _questService = questService;
            _signalBus = signalBus;
        }

        public void Initialize()
        {
            // Nothing is subscribed in the constructor, so dialogs ending before Initialize are
            // not counted.
            _signalBus.Subscribe<DialogEndedSignal>(OnDialogEnded);
            _signalBus.Subscribe<Signals.QuestActivatedSignal>(OnQuestActivated);

            Debug.Log("[TalkObjectiveTracker] Инициализирован (подписка на события диалогов)");
        }

        public void Dispose()
        {
            // TryUnsubscribe tolerates handlers that were never subscribed, so Dispose is harmless
            // without a prior Initialize.
            _signalBus.TryUnsubscribe<DialogEndedSignal>(OnDialogEnded);
            _signalBus.TryUnsubscribe<Signals.QuestActivatedSignal>(OnQuestActivated);
        }

        private void OnQuestActivated(Signals.QuestActivatedSignal signal)
        {
            if (signal?.Quest == null)
            {
                return;
            }

            SyncTalkObjectivesForQuest(signal.Quest);
        }

        private void OnDialogEnded(DialogEndedSignal signal)
        {
            if (signal == null)
            {
                return;
            }

            Uid speakerId = signal.SpeakerCharacterId;
            // Skipping an empty speaker id keeps a dialog without a character from matching
            // objectives whose target id is empty.
            if (speakerId == Uid.Empty)
            {
                return;
            }

            OnDialogueCompleted(speakerId);
        }

        private void OnDialogueCompleted(Uid npcId)
        {
            foreach (Quest quest in _questService.GetActiveQuests())
            {
                // Every matching objective gets its own increment, so two Talk objectives for the
                // same NPC in one quest each advance on a single dialog.
                foreach (QuestObjective objective in quest.Objectives.Where(o => o.Type == ObjectiveType.Talk && o.TargetId == npcId && !o.IsCompleted))
                {
                    // One dialog adds exactly 1. Example: an objective requiring 2 needs two
                    // finished dialogs with that NPC.
                    _questService.AddObjectiveProgress(quest.QuestId, objective.ObjectiveId, 1);
                    Debug.Log($"[TalkObjectiveTracker] Завершен диалог с NPC {npcId}, прогресс квеста '{quest.Name}' обновлен");
                }
            }
        }

        private void SyncTalkObjectivesForQuest(Quest quest)
        {
        }

        public void OnTalkedToNpc(Uid npcId)
        {
            OnDialogueCompleted(npcId);
        }
    }
}
