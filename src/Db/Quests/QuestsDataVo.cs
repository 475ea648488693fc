/*
 * Serializable quest definitions. Each quest carries objectives, rewards and completion actions,
 * plus a required level, a giver id and a marker flag.
 */
using System;
using Db.Teleport;
using Game.Core.Uids;
using Game.Teleport.Signals;

namespace Db.Quests
{
    [Serializable]
    public class QuestsDataVo
    {
        public QuestDefinitionVo[] quests;
    }

    [Serializable]
    public class QuestDefinitionVo
    {
        public Uid questId;
        public int version = 1;
        public string name;
        public string description;
        public QuestType type;
        public ObjectiveDefinitionData[] objectives;
        public RewardDefinitionData[] rewards;
        public int requiredPlayerLevel;
        /// <summary>
        /// Defaults to true, just as version defaults to 1, on a freshly constructed quest, unless
        /// data sets it otherwise.
        /// </summary>
        public bool showMarker = true;
        public Uid questGiverId;
        public CompletionActionDefinitionData[] completionActions;
    }

    [Serializable]
    public class ObjectiveDefinitionData
    {
        public Uid objectiveId;
        public Uid targetId;
        public MarkerRuntimeTargetType markerRuntimeTarget;
        public string description;
        public ObjectiveType type;
        /// <summary>
        /// Stored as a long, as is the reward amount below.
        /// </summary>
        public long requiredProgress;
    }

    [Serializable]
    public class RewardDefinitionData
    {
        public RewardType type;
        public Uid rewardId;
        public long amount;
    }

    [Serializable]
    public class CompletionActionDefinitionData
    {
        public CompletionActionType type;
        public TeleportTargetKind teleportTargetKind;
        public Uid teleportTargetUid;
        public string teleportPersistentSceneId;
        /// <summary>
        /// Defaults to true on a newly constructed action, like showMarker on a quest.
        /// </summary>
        public bool teleportPersistAfterTeleport = true;
        public ETeleportLocationId eTeleportDestination;
    }
}
