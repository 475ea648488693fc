/*
 * Dialog record lookup by Uid, plus access to every dialog at once.
 */
using Game.Core.Uids;

namespace Db.Dialogs
{
    public interface IDialogBase
    {
        DialogVo GetDialog(Uid dialogId);
        DialogVo[] GetAll();
    }
}
