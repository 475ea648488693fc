using System;
using Game.Core.Uids;

namespace Db.Dialogs
{
    /// <summary>
    /// Root of the dialog table.
    /// </summary>
    [Serializable]
    public class DialogsDataVo
    {
        public DialogVo[] dialogs;
    }

    [Serializable]
    public class DialogVo
    {
        /// <summary>
        /// Уникальный ID диалога
        /// </summary>
        public Uid dialogId;

        /// <summary>
        /// ID персонажа, который говорит эти реплики
        /// </summary>
        public Uid speakerCharacterId;

        /// <summary>
        /// Имя NPC/персонажа для отображения в UI
        /// </summary>
        public string npcName;

        /// <summary>
        /// ID квеста, который запускается при открытии диалога (если установлен)
        /// </summary>
        public Uid startQuestId;

        /// <summary>
        /// Ключевые слова, которые запускают остановку диалога
        /// </summary>
        public string stopWord;

        /// <summary>
        /// Список реплик диалога
        /// </summary>
        public DialogLineVo[] lines;
    }

    /// <summary>
    /// A single spoken line inside a dialog.
    /// </summary>
    [Serializable]
    public class DialogLineVo
    {
        /// <summary>
        /// Текст реплики
        /// </summary>
        public string text;
    }
}
