/*
 * Serves dialog entries from the DialogData config. It reads Data without calling Initialize
 * itself, unlike the other bases here. A missing Data or dialogs array is logged and yields null
 * or an empty array. OnDataLoaded only logs the outcome of loading.
 */
using System;
using System.Linq;
using Db.Utils;
using UnityEngine;
using Game.Core.Uids;

namespace Db.Dialogs.Impls
{
    public class DialogBase : ARemoteBase<DialogsDataVo>, IDialogBase
    {
        protected override string AssetName => "DialogData";

        protected override string GetRemoteJson() => string.Empty;

        public DialogVo GetDialog(Uid dialogId)
        {
            if (Data != null && Data.dialogs != null)
            {
                // Linear scan for the first matching dialogId; returns null when none matches.
                return Data.dialogs.FirstOrDefault(d => d.dialogId == dialogId);
            }
            else
            {
                Debug.LogWarning($"[DialogBase] Data is null. Make sure DialogData asset exists.");
                return null;
            }
        }

        public DialogVo[] GetAll()
        {
            if (Data != null && Data.dialogs != null)
            {
                // Returns the stored array itself, so changes by callers affect later reads.
                return Data.dialogs;
            }
            else
            {
                Debug.LogWarning($"[DialogBase] Data is null. Returning empty array. Create DialogData asset in configs.");
                return Array.Empty<DialogVo>();
            }
        }

        /// <summary>
        /// Builds no index; it only logs how many dialogs loaded, or a warning when none did.
        /// </summary>
        protected override void OnDataLoaded()
        {
            if (Data != null && Data.dialogs != null)
            {
                Debug.Log($"[DialogBase] Загружено {Data.dialogs.Length} диалогов");
            }
            else
            {
                Debug.LogWarning($"[DialogBase] Data is null after loading. Create DialogData asset.");
            }
        }
    }
}
