/*
 * Stores Quest objects by Uid, with lookup by status, removal and an existence check. SaveAll and
 * LoadAll persist the whole set.
 */
using System.Collections.Generic;
using Game.Quests.Domain;
using Game.Core.Uids;

namespace Game.Quests.Application
{
    /// <summary>
    /// Репозиторий квестов
    /// </summary>
    public interface IQuestRepository
    {
        Quest GetQuest(Uid questId);
        IReadOnlyCollection<Quest> GetAllQuests();
        IReadOnlyCollection<Quest> GetQuestsByStatus(QuestStatus status);
        void AddOrUpdateQuest(Quest quest);
        void RemoveQuest(Uid questId);
        bool HasQuest(Uid questId);

        void SaveAll();
        void LoadAll();
    }
}
