using System.Linq;
using Db.Dialogs;
using Game.Core.Uids;
using Game.Dialogs.Domain;
using global::Core.SaveSystem;

namespace Game.Dialogs.Factories
{
    /// <summary>
    /// Фабрика для создания диалогов из данных (Db.Dialogs) и сохранений.
    /// </summary>
    public sealed class DialogFactory : IDialogFactory
    {
        /// <summary>
        /// Создает новый диалог из определения Db.
        /// </summary>
        public Dialog CreateDialog(DialogVo definition)
        {
            // A missing lines array gives a dialog with no lines. A null entry becomes an empty
            // line rather than being dropped, so line indices stay aligned with the data.
            var lines = (definition.lines ?? new DialogLineVo[0])
                .Select(l => new DialogLine(l?.text))
                .ToList();

            return new Dialog(
                dialogId: definition.dialogId,
                speakerCharacterId: definition.speakerCharacterId,
                npcName: definition.npcName,
                startQuestId: definition.startQuestId,
                questNotCompletedText: definition.stopWord,
                lines: lines);
        }

        /// <summary>
        /// Создает диалог, загружая состояние из сохранения.
        /// Это позволяет восстановить прогресс диалога при загрузке игры.
        /// </summary>
        public Dialog CreateDialogFromSave(DialogVo definition, DialogSaveData saveData)
        {
            // Status and line index are taken from the save as they are. The index is not
            // range-checked here; GetCurrentLine clamps it when it is read.
            var dialog = CreateDialog(definition);
            // перезаписываем состояние из сохранения
            dialog.Status = (DialogStatus)saveData.status;
            dialog.CurrentLineIndex = saveData.currentLineIndex;
            return dialog;
        }
    }
}
