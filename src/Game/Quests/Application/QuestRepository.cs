/*
 * Keeps the in-memory quests, keyed by quest id, and moves them to and from the save data held by
 * the game data provider. Construction initialises the quest base when it is a remote base and
 * then loads at once. Saved records are rebuilt through the factory against their current
 * definitions. When there is no save, every quest in the database is created fresh and written
 * back immediately with SaveAll. Reads return new lists, but the Quest instances in them are the
 * stored ones, so a change made through them reaches save data only on the next SaveAll.
 */
using System.Collections.Generic;
using System.Linq;
using Core.SaveSystem;
using Db.Quests;
using Game.Core.Uids;
using Game.Quests.Domain;
using Game.Quests.Factories;
using UnityEngine;

namespace Game.Quests.Application
{
    /// <summary>
    /// Репозиторий для хранения и управления квестами
    /// </summary>
    public class QuestRepository : IQuestRepository
    {
        private readonly IGameDataProvider _gameDataProvider;
        private readonly IQuestsBase _questsBase;
        private readonly IQuestFactory _questFactory;
        /// <summary>
        /// One quest per id; adding a quest whose id is already present replaces the stored one.
        /// </summary>
        private readonly Dictionary<Uid, Quest> _quests = new();

        public QuestRepository(
            IGameDataProvider gameDataProvider,
            IQuestsBase questsBase,
            IQuestFactory questFactory)
        {
            _gameDataProvider = gameDataProvider;
            _questsBase = questsBase;
            _questFactory = questFactory;

            (_questsBase as Db.Utils.IRemoteBase)?.Initialize();
            LoadAll();
        }

        public Quest GetQuest(Uid questId)
        {
            // An unknown id yields null rather than an exception.
            _quests.TryGetValue(questId, out Quest quest);
            return quest;
        }

        public IReadOnlyCollection<Quest> GetAllQuests()
        {
            // ToList gives a snapshot, so callers may add or remove quests while iterating the
            // result.
            return _quests.Values.ToList();
        }

        public IReadOnlyCollection<Quest> GetQuestsByStatus(QuestStatus status)
        {
            return _quests.Values.Where(q => q.Status == status).ToList();
        }

        public void AddOrUpdateQuest(Quest quest)
        {
            if (quest == null)
            {
                Debug.LogWarning("[QuestRepository] Попытка добавить null квест");
                return;
            }

            // Same-id quests overwrite each other, so this is both insert and replace.
            _quests[quest.QuestId] = quest;
        }

        public void RemoveQuest(Uid questId)
        {
            _quests.Remove(questId);
        }

        public bool HasQuest(Uid questId)
        {
            return _quests.ContainsKey(questId);
        }

        /// <summary>
        /// Сохранить все квесты в данные игры
        /// </summary>
        public void SaveAll()
        {
            GameData gameData = _gameDataProvider.Data;
            gameData.quests ??= new List<QuestSaveData>();
            // The save list is rebuilt from scratch each time, so a quest removed from the
            // repository also disappears from the save.
            gameData.quests.Clear();

            foreach (Quest quest in _quests.Values)
            {
                // Each quest becomes one record, with its status stored as the enum's int value
                // and one entry per objective. Reward given flags are not part of the record.
                QuestSaveData questSave = new()
                {
                    questId = quest.QuestId,
                    status = (int)quest.Status,
                    startTimeMs = quest.StartTimeMs,
                    completionTimeMs = quest.CompletionTimeMs,
                    objectives = quest.Objectives.Select(o => new ObjectiveSaveData
                    {
                        objectiveId = o.ObjectiveId,
                        currentProgress = o.CurrentProgress,
                        isCompleted = o.IsCompleted
                    }).ToList(),
                    version = 1
                };

                gameData.quests.Add(questSave);
            }

            // The record list is filled in place on the provider's data before it is asked to
            // persist.
            _gameDataProvider.Save();
            Debug.Log($"[QuestRepository] Сохранено {_quests.Count} квестов");
        }

        /// <summary>
        /// Загрузить все квесты из данных игры
        /// </summary>
        public void LoadAll()
        {
            // Clearing first makes LoadAll a full reload, so quests added in memory since the last
            // SaveAll are dropped.
            _quests.Clear();
            
            GameData gameData = _gameDataProvider.Data;
            
            // A null list and an empty list both count as no save. If the database also has no
            // quests, the empty save is written and the next load takes this branch again.
            if (gameData.quests == null || gameData.quests.Count == 0)
            {
                Debug.Log("[QuestRepository] Нет сохраненных квестов, загружаем доступные квесты из базы");
                LoadAvailableQuestsFromDatabase();
                return;
            }

            foreach (QuestSaveData questSave in gameData.quests)
            {
                var questDef = _questsBase.GetQuest(questSave.questId);
                // A record whose definition no longer exists is skipped, so it is left out on the
                // next SaveAll.
                if (questDef == null)
                {
                    Debug.LogWarning($"[QuestRepository] Не найдено определение для квеста {questSave.questId}");
                    continue;
                }

                // The dictionary key comes from the built quest, that is, from the definition's
                // questId.
                Quest quest = _questFactory.CreateQuestFromSave(questDef, questSave);
                _quests[quest.QuestId] = quest;
            }

            Debug.Log($"[QuestRepository] Загружено {_quests.Count} квестов из сохранения");
        }

        /// <summary>
        /// Загрузить доступные квесты из базы данных (если нет сохранений)
        /// </summary>
        private void LoadAvailableQuestsFromDatabase()
        {
            foreach (QuestDefinitionVo questDef in _questsBase.GetAllQuests())
            {
                Quest quest = _questFactory.CreateQuest(questDef);
                _quests[quest.QuestId] = quest;
            }

            Debug.Log($"[QuestRepository] Загружено {_quests.Count} доступных квестов из базы данных");
            // Writes the fresh quests at once, so the next load takes the saved-records path.
            SaveAll();
        }
    }
}
