/*
 * Holds a dialog's fixed definition data and ordered lines, plus the mutable Status and
 * CurrentLineIndex that DialogService moves forward and the factory restores from saves.
 */
using System;
using System.Collections.Generic;
using Game.Core.Uids;
using Game.Dialogs.Domain;

namespace Game.Dialogs.Domain
{
    /// <summary>
    /// Диалог персонажа.
    /// Может иметь один вариант строки (для мини-диалогов) или несколько строк (для полноценных диалогов).
    /// </summary>
    public sealed class Dialog
    {
        private readonly List<DialogLine> _lines;

        public Uid DialogId { get; }
        public Uid SpeakerCharacterId { get; }
        public string NpcName { get; }
        public Uid StartQuestId { get; }
        public string QuestNotCompletedText { get; }
        public IReadOnlyList<DialogLine> Lines => _lines;

        /// <summary>
        /// Статус состояния диалога.
        /// </summary>
        public DialogStatus Status { get; set; }

        /// <summary>
        /// Индекс текущей строки (0-based).
        /// </summary>
        public int CurrentLineIndex { get; set; }

        public Dialog(
            Uid dialogId,
            Uid speakerCharacterId,
            string npcName,
            Uid startQuestId,
            string questNotCompletedText,
            List<DialogLine> lines)
        {
            DialogId = dialogId;
            SpeakerCharacterId = speakerCharacterId;
            NpcName = npcName ?? string.Empty;
            StartQuestId = startQuestId;
            QuestNotCompletedText = questNotCompletedText ?? string.Empty;

            // Null text fields become empty strings and a null line list becomes an empty list; a
            // non-null list is kept as given, not copied.
            _lines = lines ?? new List<DialogLine>();
            Status = DialogStatus.NotStarted;
            CurrentLineIndex = 0;
        }

        public bool HasLines => _lines.Count > 0;

        public DialogLine GetCurrentLine()
        {
            if (_lines.Count == 0)
                return null;

            var index = Math.Clamp(CurrentLineIndex, 0, _lines.Count - 1);
            return _lines[index];
        }

        /// <summary>
        /// Можно ли переключить реплику вперёд внутри текущего диалога.
        /// Для single-line всегда false.
        /// </summary>
        public bool CanAdvance()
        {
            if (_lines.Count == 0)
                return false;

            // True only before the last line: with 3 lines, index 1 gives true and index 2 gives
            // false, and a single-line dialog gives false at index 0.
            return CurrentLineIndex < _lines.Count - 1;
        }

        public void ResetProgress()
        {
            Status = DialogStatus.NotStarted;
            CurrentLineIndex = 0;
        }
    }
}
