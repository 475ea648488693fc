/*
 * Quest enums for category, objective, reward, completion action and runtime marker target, plus
 * quest definition lookups by id, type or giver.
 */
using Game.Core.Uids;

namespace Db.Quests
{
    public enum QuestType
    {
        Main,
        Side,
        Daily,
        Gathering,
        Hunting,
        Delivery,
        Cooking,
        Cleaning,
        Trading,
        Exploration
    }

    public enum ObjectiveType
    {
        Collect,
        Kill,
        Deliver,
        Talk,
        Explore,
        Cook,
        Clean,
        Escort,
        Interact,
        Placeable
    }

    public enum RewardType
    {
        Currency,
        Item,
        Reputation,
        Experience
    }

    /// <summary>
    /// Teleport is the only completion action defined.
    /// </summary>
    public enum CompletionActionType
    {
        Teleport
    }

    /// <summary>
    /// Explicit values 0 and 1 keep the stored numbers the same even if members are reordered.
    /// </summary>
    public enum MarkerRuntimeTargetType
    {
        None = 0,
        NearestOrderVisitor = 1,
    }

    public interface IQuestsBase
    {
        QuestDefinitionVo GetQuest(Uid questId);
        QuestDefinitionVo[] GetAllQuests();
        QuestDefinitionVo[] GetQuestsByType(QuestType type);
        /// <summary>
        /// Filters quests by the Uid of the character who gives them.
        /// </summary>
        QuestDefinitionVo[] GetQuestsByGiver(Uid questGiverId);
    }
}
