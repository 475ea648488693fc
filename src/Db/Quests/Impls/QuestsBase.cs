/*
 * Looks up quest definitions from the "QuestsData" config asset. Each query calls Initialize, then
 * guards against a null Data or quests array. On that path GetQuest returns null and the array
 * queries return an empty array, each with a warning log. OnDataLoaded runs once inside
 * Initialize, right after loading, and logs either the quest count or a warning.
 */
using System.Linq;
using Db.Assets;
using Db.Utils;
using Game.Core.Uids;
using UnityEngine;

namespace Db.Quests.Impls
{
    [CreateAssetMenu(menuName = "Databases/QuestsBase", fileName = "QuestsBase")]
    public class QuestsBase : ARemoteBase<QuestsDataVo>, IQuestsBase
    {
        protected override string AssetName => "QuestsData";

        protected override string GetRemoteJson() => string.Empty;

        public QuestDefinitionVo GetQuest(Uid questId)
        {
            Initialize();
            if (Data != null && Data.quests != null)
            {
                // Null comes back both when the id is absent and when data is missing, so callers
                // can tell the two apart only by the logged warning.
                return Data.quests.FirstOrDefault(q => q.questId == questId);
            }
            Debug.LogWarning($"[QuestsBase] Data is null. Make sure QuestsData asset exists.");
            return null;
        }

        public QuestDefinitionVo[] GetAllQuests()
        {
            Initialize();
            if (Data != null && Data.quests != null)
            {
                // Hands out the stored array itself, unlike the filtered queries below, which
                // build a new array with ToArray.
                return Data.quests;
            }
            Debug.LogWarning($"[QuestsBase] Data is null. Returning empty array. Create QuestsData asset in Resources/Db/");
            return System.Array.Empty<QuestDefinitionVo>();
        }

        public QuestDefinitionVo[] GetQuestsByType(QuestType type)
        {
            Initialize();
            if (Data != null && Data.quests != null)
            {
                // An empty result array means no quest has this type.
                return Data.quests.Where(q => q.type == type).ToArray();
            }
            Debug.LogWarning($"[QuestsBase] Data is null. Returning empty array.");
            return System.Array.Empty<QuestDefinitionVo>();
        }

        public QuestDefinitionVo[] GetQuestsByGiver(Uid questGiverId)
        {
            Initialize();
            if (Data != null && Data.quests != null)
            {
                return Data.quests.Where(q => q.questGiverId == questGiverId).ToArray();
            }
            Debug.LogWarning($"[QuestsBase] Data is null. Returning empty array.");
            return System.Array.Empty<QuestDefinitionVo>();
        }

        protected override void OnDataLoaded()
        {
            if (Data != null && Data.quests != null)
            {
                Debug.Log($"[QuestsBase] Загружено {Data.quests.Length} квестов");
            }
            else
            {
                Debug.LogWarning($"[QuestsBase] Data is null after loading. Create QuestsData.asset in Resources/Db/ folder");
            }
        }
    }
}
