using Game.Core.Uids;
using Game.Dialogs.Domain;

namespace Game.Dialogs.Signals
{
    /// <summary>
    /// Сигнал о старте диалога / запуске мини-диалога.
    /// </summary>
    public sealed class DialogStartedSignal
    {
        /// <summary>
        /// Carries the live Dialog instance, so handlers see later changes to its status and line
        /// index.
        /// </summary>
        public Dialog Dialog { get; }

        public DialogStartedSignal(Dialog dialog)
        {
            Dialog = dialog;
        }
    }

    /// <summary>
    /// Сигнал о смене текущей реплики диалога/мини-диалога.
    /// </summary>
    public sealed class DialogLineChangedSignal
    {
        public Uid DialogId { get; }
        public int LineIndex { get; }
        public string LineText { get; }

        /// <summary>
        /// When fired by DialogService, LineText is never null, and a dialog with no lines sends an
        /// empty string.
        /// </summary>
        public DialogLineChangedSignal(Uid dialogId, int lineIndex, string lineText)
        {
            DialogId = dialogId;
            LineIndex = lineIndex;
            LineText = lineText;
        }
    }

    /// <summary>
    /// Сигнал о завершении диалога / мини-диалога.
    /// </summary>
    public sealed class DialogEndedSignal
    {
        public Uid DialogId { get; }
        public Uid SpeakerCharacterId { get; }

        /// <summary>
        /// For a refusal line DialogId is Uid.Empty, so handlers should not look it up as a stored
        /// dialog.
        /// </summary>
        public DialogEndedSignal(Uid dialogId, Uid speakerCharacterId)
        {
            DialogId = dialogId;
            SpeakerCharacterId = speakerCharacterId;
        }
    }
}
