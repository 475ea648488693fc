/*
 * Asset type for the dialog config, created from the Databases menu and identified as DialogData.
 */
using UnityEngine;
using Plugins.Libs.UnityGoogleSheetsDatabase.Runtime;

namespace Db.Dialogs.Impls
{
    [CreateAssetMenu(menuName = "Databases/DialogData", fileName = "DialogData")]
    public class DialogData : DataBase<DialogsDataVo>
    {
        public override string ConfigName => "DialogData";
    }
}
