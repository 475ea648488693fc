/*
 * Builds domain dialogs from database definitions, either fresh or restored with a save record's
 * progress.
 */
using Core.SaveSystem;
using Db.Dialogs;
using Game.Dialogs.Domain;

namespace Game.Dialogs.Factories
{
    /// <summary>
    /// Фабрика диалогов
    /// </summary>
    public interface IDialogFactory
    {
        Dialogs.Domain.Dialog CreateDialog(DialogVo definition);
        Dialogs.Domain.Dialog CreateDialogFromSave(DialogVo definition, DialogSaveData saveData);
    }
}
