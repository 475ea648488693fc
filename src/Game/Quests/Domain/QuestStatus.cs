/*
 * Available is 0, so a default QuestStatus reads as Available.
 */
namespace Game.Quests.Domain
{
    public enum QuestStatus
    {
        Available,
        Active,
        InProgress,
        Completed,
        Failed,
        Cancelled
    }
}
