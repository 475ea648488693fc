/*
 * A single quest reward with its type, id and amount, plus a given flag that the reward service
 * sets after a successful payout and Quest.Reset clears.
 */
using Db.Quests;
using Game.Core.Uids;

namespace Game.Quests.Domain
{
    public class QuestReward
    {
        // Прямые свойства
        public RewardType Type { get; }
        public Uid RewardId { get; }
        public long Amount { get; }

        // Изменяемое состояние
        public bool IsGiven { get; set; }

        public QuestReward(RewardType type, Uid rewardId, long amount)
        {
            Type = type;
            RewardId = rewardId;
            Amount = amount;

            IsGiven = false;
        }

        /// <summary>
        /// Отметить, что награда выдана
        /// </summary>
        public void MarkAsGiven()
        {
            IsGiven = true;
        }
    }
}
