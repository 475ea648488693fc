using Core.SaveSystem;
using Db.Quests;
using Game.Quests.Domain;

namespace Game.Quests.Factories
{
    /// <summary>
    /// Фабрика квестов
    /// </summary>
    public interface IQuestFactory
    {
        /// <summary>
        /// Создать квест из определения
        /// </summary>
        Quest CreateQuest(QuestDefinitionVo definition);

        /// <summary>
        /// Создать квест из сохранения
        /// </summary>
        Quest CreateQuestFromSave(QuestDefinitionVo definition, QuestSaveData saveData);

        /// <summary>
        /// Builds a single objective or reward from definition data, apart from building a whole
        /// quest.
        /// </summary>
        QuestObjective CreateObjective(ObjectiveDefinitionData data);

        QuestReward CreateReward(RewardDefinitionData data);
    }
}
