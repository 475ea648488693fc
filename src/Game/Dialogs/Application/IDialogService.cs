/*
 * Runs one dialog at a time: start it by id or as a speaker's next dialog, step it with Advance,
 * then call EndDialog. Each bool reports whether the step took effect.
 */
using Cysharp.Threading.Tasks;
using Game.Dialogs.Domain;
using Game.Core.Uids;

namespace Game.Dialogs.Application
{
    /// <summary>
    /// Сервис управления диалогами
    /// </summary>
    public interface IDialogService
    {
        Dialog ActiveDialog { get; }
        bool HasActiveDialog { get; }

        bool StartDialog(Uid dialogId);
        bool StartNextDialogForSpeaker(Uid speakerCharacterId);
        bool Advance();
        void EndDialog();
    }
}
