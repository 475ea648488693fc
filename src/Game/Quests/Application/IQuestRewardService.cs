using Game.Quests.Domain;

namespace Game.Quests.Application
{
    /// <summary>
    /// Сервис выдачи наград квеста (монеты в игровой кошелёк).
    /// </summary>
    public interface IQuestRewardService
    {
        /// <summary>
        /// Выдать все награды квеста в кошелёк игрока.
        /// </summary>
        bool GiveRewards(Quest quest);

        /// <summary>
        /// Проверить, можно ли выдать награды (например, есть деньги и кошелёк готов).
        /// </summary>
        bool CanGiveRewards(Quest quest);
    }
}
