/*
 * Runs two per-frame jobs driven by Zenject's Tick. The first is a one-time check on the first
 * tick that activates quest 0 from the quest database, but only while the saved data still marks a
 * first launch. The second toggles the quit confirmation window on Escape. The first-launch flag
 * lives in GameDataProvider's data and is cleared and saved only after a successful activation. A
 * failed attempt therefore leaves the flag set for a later instance to try again.
 */
using Core.SaveSystem.Impls;
using Db.Quests;
using Db.Utils;
using Game.Quests.Application;
using Game.Services;
using UnityEngine;
using Zenject;

namespace Game
{
    /// <summary>
    /// Manages global game systems initialization and updates
    /// </summary>
    public class GameManager : IInitializable, ITickable
    {
        private readonly IRemoteBase[] remoteBase;
        private readonly IUiBlockingWindowsService _uiBlockingWindowsService;
        private readonly IQuitConfirmWindow _quitConfirmWindow;
        private readonly IQuestsBase _questsBase;
        private readonly IQuestService _questService;
        private readonly GameDataProvider _gameDataProvider;
        /// <summary>
        /// This is set before the attempt runs, so each instance tries activation at most once,
        /// even when the attempt fails or returns early.
        /// </summary>
        private bool _hasCheckedFirstQuest;

        public GameManager(
            IRemoteBase[] remoteBase,
            IUiBlockingWindowsService uiBlockingWindowsService,
            IQuitConfirmWindow quitConfirmWindow,
            IQuestsBase questsBase,
            IQuestService questService,
            GameDataProvider gameDataProvider
        )
        {
            this.remoteBase = remoteBase;
            _uiBlockingWindowsService = uiBlockingWindowsService;
            _quitConfirmWindow = quitConfirmWindow;
            _questsBase = questsBase;
            _questService = questService;
            _gameDataProvider = gameDataProvider;
        }

        public void Initialize()
        {
        }

        public void Tick()
        {
            // Проверяем первый квест при первом тике (когда мир уже загружен)
            if (!_hasCheckedFirstQuest)
            {
                // The flag is set before the call, so an exception or early return inside
                // TryActivateFirstQuest cannot make the attempt repeat on every frame.
                _hasCheckedFirstQuest = true;
                TryActivateFirstQuest();
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // Escape closes the window when it is already open. When it is closed, Escape
                // opens it only if no blocking window is shown. For example, with an
                // inventory-style blocking window open, Escape does nothing here.
                if (_quitConfirmWindow.IsOpen())
                {
                    _quitConfirmWindow.Hide();
                }
                else if (!_uiBlockingWindowsService.IsAnyBlockingWindowOpen())
                {
                    _quitConfirmWindow.Show();
                }
            }
        }

        /// <summary>
        /// Активирует первый квест из базы данных, если была первая сессия
        /// </summary>
        private void TryActivateFirstQuest()
        {
            // A false flag means a previous session already activated the first quest, so nothing
            // is looked up.
            if (!_gameDataProvider.Data.isFirstLaunch)
            {
                return;
            }

            QuestDefinitionVo[] allQuests = _questsBase.GetAllQuests();
            if (allQuests == null || allQuests.Length == 0)
            {
                Debug.LogWarning("[GameManager] База данных квестов пуста, первый квест не может быть активирован");
                return;
            }

            // Берем первый квест из базы данных (индекс 0)
            QuestDefinitionVo firstQuest = allQuests[0];
            // A null entry at index 0 ends the attempt without trying later entries.
            if (firstQuest == null)
            {
                Debug.LogWarning("[GameManager] Первый квест в базе данных равен null");
                return;
            }

            // The service's bool result alone decides whether the first-launch flag gets cleared.
            if (_questService.ActivateQuest(firstQuest.questId))
            {
                Debug.Log($"[GameManager] Первый квест '{firstQuest.name}' (ID: {firstQuest.questId}) успешно активирован при первом запуске игры");
                
                // Помечаем, что первый запуск уже был обработан
                _gameDataProvider.Data.isFirstLaunch = false;
                // Clearing and saving happen only on success, so isFirstLaunch stays true in the
                // data after a failed activation.
                _gameDataProvider.Save();
            }
            else
            {
                // The flag is left untouched here, so a new GameManager loaded with the same data
                // will try this quest again.
                Debug.LogWarning($"[GameManager] Не удалось активировать первый квест '{firstQuest.name}' (ID: {firstQuest.questId})");
            }
        }
    }
}
