/*
 * ScriptableObject asset holding QuestsDataVo, created from the Databases menu and named by
 * ConfigName "QuestsData".
 */
using Plugins.Libs.UnityGoogleSheetsDatabase.Runtime;
using UnityEngine;

namespace Db.Quests
{
    [CreateAssetMenu(menuName = "Databases/QuestsData", fileName = "QuestsData")]
    public class QuestsData : DataBase<QuestsDataVo>
    {
        public override string ConfigName => "QuestsData";
    }
}
