/*
 * Stores Dialog objects keyed by Uid and lists them per speaker. SaveAll and LoadAll move the
 * whole set to and from storage.
 */
using System.Collections.Generic;
using Game.Dialogs.Domain;
using Game.Core.Uids;

namespace Game.Dialogs.Application
{
    /// <summary>
    /// Репозиторий диалогов
    /// </summary>
    public interface IDialogRepository
    {
        Dialog GetDialog(Uid dialogId);
        IReadOnlyCollection<Dialog> GetAllDialogs();
        IReadOnlyList<Dialog> GetDialogsBySpeakerOrdered(Uid speakerCharacterId);
        void AddOrUpdateDialog(Dialog dialog);
        void SaveAll();
        void LoadAll();
    }
}
