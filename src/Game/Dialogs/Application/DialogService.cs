/*
 * Runs conversations with one active dialog at a time, taking dialogs from IDialogRepository and
 * reporting start, line changes and end through SignalBus. After each status or line change it
 * writes the dialog back and calls SaveAll. A speaker's next dialog is chosen in Db order, but a
 * completed dialog whose start quest is not yet completed blocks it and plays a one-line ephemeral
 * reply instead. Ending a regular dialog marks it Completed and then activates its start quest;
 * ephemeral replies and dialogs replaced by another start skip both steps.
 */
using System.Linq;
using Game.Core.Uids;
using Game.Dialogs.Domain;
using Game.Dialogs.Signals;
using UnityEngine;
using Zenject;
using Game.Quests.Application;
using Game.Quests.Domain;

namespace Game.Dialogs.Application
{
    /// <summary>
    /// Сервис управления диалогами.
    /// Поддерживает один активный диалог (или мини-диалог) в единицу времени.
    /// </summary>
    public sealed class DialogService : IDialogService
    {
        private readonly IDialogRepository _dialogRepository;
        private readonly SignalBus _signalBus;
        private readonly IQuestService _questService;
        /// <summary>
        /// True while the active dialog is a generated one-line reply that is never stored; this
        /// stops EndDialogInternal from marking it Completed.
        /// </summary>
        private bool _isEphemeralActive;

        public Dialog ActiveDialog { get; private set; }
        public bool HasActiveDialog => ActiveDialog != null;

        public DialogService(IDialogRepository dialogRepository, SignalBus signalBus, IQuestService questService)
        {
            _dialogRepository = dialogRepository;
            _signalBus = signalBus;
            _questService = questService;
        }

        public bool StartDialog(Uid dialogId)
        {
            var definition = _dialogRepository.GetDialog(dialogId);
            if (definition == null)
            {
                Debug.LogWarning($"[DialogService] Диалог {dialogId} не найден");
                return false;
            }

            // A different active dialog is closed without completion or quest activation, while
            // starting the same dialog again keeps it and replays the signals.
            if (ActiveDialog != null && ActiveDialog.DialogId != dialogId)
            {
                EndDialogInternal(activateQuestOnEnd: false);
            }

            ActiveDialog = definition;
            _isEphemeralActive = false;
            ActiveDialog.Status = DialogStatus.InProgress;
            // A negative saved index is raised to 0 and a positive one is kept, so the dialog
            // resumes at its saved line.
            if (ActiveDialog.CurrentLineIndex < 0)
                ActiveDialog.CurrentLineIndex = 0;

            _dialogRepository.AddOrUpdateDialog(ActiveDialog);
            _dialogRepository.SaveAll();

            _signalBus.Fire(new DialogStartedSignal(ActiveDialog));
            FireLineChanged(ActiveDialog);

            return true;
        }

        public bool StartNextDialogForSpeaker(Uid speakerCharacterId)
        {
            var dialogs = _dialogRepository.GetDialogsBySpeakerOrdered(speakerCharacterId);
            if (dialogs.Count == 0)
            {
                // Диагностика: выводим все доступные диалоги и их speakerCharacterId
                var allDialogs = _dialogRepository.GetAllDialogs();
                var availableSpeakerIds = allDialogs.Select(d => d.SpeakerCharacterId.ToString()).Distinct().Take(10).ToArray();
                Debug.LogWarning($"[DialogService] Для NPC {speakerCharacterId} не найдено диалогов. Всего диалогов: {allDialogs.Count}. Примеры speakerIds: {string.Join(", ", availableSpeakerIds)}");
                return false;
            }

            // Берём первый НЕ завершённый диалог
            var next = dialogs.FirstOrDefault(d => d.Status != DialogStatus.Completed);

            // Прогрессия по старт-квестам:
            // если квест ранее завершённого диалога ещё не выполнен — запускаем ephemeral реплику.
            Dialog blockingCompleted = null;
            // Scans the dialogs before next, or all of them when next is null, and keeps only the
            // last Completed one with a start quest. For example, with D1 Completed with quest Q1
            // and D2 NotStarted, the ephemeral reply plays if Q1 is missing or not Completed, and
            // D2 starts otherwise.
            for (int i = 0; i < dialogs.Count; i++)
            {
                var d = dialogs[i];
                if (next != null && d.DialogId == next.DialogId)
                    break;

                if (d.Status == DialogStatus.Completed && d.StartQuestId != Uid.Empty)
                    blockingCompleted = d;
            }

            if (blockingCompleted != null)
            {
                var q = _questService.GetQuest(blockingCompleted.StartQuestId);
                // A quest that GetQuest cannot find counts as not completed, so it still blocks.
                if (!(q != null && q.Status == QuestStatus.Completed))
                {
                    StartEphemeralLine(
                        speakerCharacterId,
                        blockingCompleted.NpcName,
                        string.IsNullOrWhiteSpace(blockingCompleted.QuestNotCompletedText)
                            ? "Сначала закончи поручение."
                            : blockingCompleted.QuestNotCompletedText);
                    return true;
                }
            }

            if (next == null)
                return false;

            return StartDialog(next.DialogId);
        }

        public bool Advance()
        {
            if (ActiveDialog == null)
                return false;

            // Нет реплик
            if (!ActiveDialog.HasLines)
            {
                EndDialog();
                return true;
            }

            if (ActiveDialog.CanAdvance())
            {
                // With three lines, Advance moves the index from 0 to 1 and from 1 to 2; at index
                // 2 CanAdvance is false, so the next call ends the dialog.
                ActiveDialog.CurrentLineIndex++;
                
                _dialogRepository.AddOrUpdateDialog(ActiveDialog);
                _dialogRepository.SaveAll();

                FireLineChanged(ActiveDialog);
                return true;
            }

            EndDialog();
            return true;
        }

        public void EndDialog()
        {
            EndDialogInternal(activateQuestOnEnd: true);
        }

        private void EndDialogInternal(bool activateQuestOnEnd)
        {
            if (ActiveDialog == null)
                return;

            // Id and quest are captured before ActiveDialog is cleared, because the end signal and
            // quest activation below still need them.
            var dialogId = ActiveDialog.DialogId;
            var startQuestId = ActiveDialog.StartQuestId;

            if (activateQuestOnEnd && !_isEphemeralActive && dialogId != Uid.Empty)
            {
                ActiveDialog.Status = DialogStatus.Completed;
                _dialogRepository.AddOrUpdateDialog(ActiveDialog);
                _dialogRepository.SaveAll();
            }

            var speakerId = ActiveDialog?.SpeakerCharacterId ?? Uid.Empty;
            // State is cleared before DialogEndedSignal fires, so listeners already see
            // HasActiveDialog as false.
            ActiveDialog = null;
            _isEphemeralActive = false;

            _signalBus.Fire(new DialogEndedSignal(dialogId, speakerId));

            // Прогрессия через "квестовые диалоги":
            // если диалог был привязан к квесту — при завершении даём игроку этот квест.
            if (activateQuestOnEnd && startQuestId != Uid.Empty)
            {
                // The quest is activated after the end signal, and its result is only logged.
                var ok = _questService.ActivateQuest(startQuestId);
                Debug.Log($"[DialogService] Старт квеста из диалога: {startQuestId}, result={ok}");
            }
        }

        private void FireLineChanged(Dialog dialog)
        {
            var line = dialog.GetCurrentLine();
            // A dialog without lines yields no line, so an empty string is sent as the text.
            _signalBus.Fire(new DialogLineChangedSignal(dialog.DialogId, dialog.CurrentLineIndex, line?.Text ?? string.Empty));
        }

        private void StartEphemeralLine(Uid speakerCharacterId, string npcName, string text)
        {
            if (ActiveDialog != null)
            {
                EndDialogInternal(activateQuestOnEnd: false);
            }

            // The ephemeral dialog has Uid.Empty as its id and no start quest, and it is never
            // added to the repository, so it is not saved and ending it activates nothing.
            var ephemeral = new Dialog(
                dialogId: Uid.Empty,
                speakerCharacterId: speakerCharacterId,
                npcName: npcName ?? string.Empty,
                startQuestId: Uid.Empty,
                questNotCompletedText: string.Empty,
                lines: new System.Collections.Generic.List<DialogLine> { new DialogLine(text) })
            {
                Status = DialogStatus.InProgress,
                CurrentLineIndex = 0
            };

            ActiveDialog = ephemeral;
            _isEphemeralActive = true;

            _signalBus.Fire(new DialogStartedSignal(ActiveDialog));
            FireLineChanged(ActiveDialog);
        }
    }
}
