using System.Collections.Generic;
using Game.Quests.Domain;
using Game.Core.Uids;

namespace Game.Quests.Application
{
    /// <summary>
    /// Сервис управления квестами
    /// </summary>
    public interface IQuestService
    {
        /// <summary>
        /// Активировать квест (сделать доступным для выполнения)
        /// </summary>
        bool ActivateQuest(Uid questId);

        /// <summary>
        /// Завершить квест
        /// </summary>
        bool CompleteQuest(Uid questId);

        /// <summary>
        /// Провалить квест
        /// </summary>
        bool FailQuest(Uid questId, string reason = "");

        /// <summary>
        /// Отменить квест
        /// </summary>
        bool CancelQuest(Uid questId);

        /// <summary>
        /// Обновить прогресс задачи квеста
        /// </summary>
        bool UpdateObjectiveProgress(Uid questId, Uid objectiveId, long progress);

        /// <summary>
        /// Добавить прогресс по задаче (инкремент)
        /// </summary>
        bool AddObjectiveProgress(Uid questId, Uid objectiveId, long delta);

        /// <summary>
        /// Получить информацию о квесте
        /// </summary>
        Quest GetQuest(Uid questId);
        
        /// <summary>
        /// Получить все активные квесты
        /// </summary>
        IReadOnlyCollection<Quest> GetActiveQuests();

        /// <summary>
        /// Получить все доступные квесты
        /// </summary>
        IReadOnlyCollection<Quest> GetAvailableQuests();

        /// <summary>
        /// Получить все завершенные квесты
        /// </summary>
        IReadOnlyCollection<Quest> GetCompletedQuests();

        /// <summary>
        /// Получить квесты по статусу
        /// </summary>
        IReadOnlyCollection<Quest> GetQuestsByStatus(QuestStatus status);

        /// <summary>
        /// Проверить, может ли игрок начать квест
        /// </summary>
        bool CanStartQuest(Uid questId, int playerLevel);

        /// <summary>
        /// Получить квесты по выдавшему персонажу
        /// </summary>
        IReadOnlyCollection<Quest> GetQuestsByGiver(Uid questGiverId);

        /// <summary>
        /// Сохранить квесты
        /// </summary>
        void SaveQuests();
    }
}
