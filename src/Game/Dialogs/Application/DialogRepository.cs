/*
 * Keeps the in-memory set of Dialog objects keyed by dialog Uid. LoadAll builds one dialog per Db
 * definition through IDialogFactory, then replaces those that have saved entries with versions
 * rebuilt from the saved status and line index. Initialize must run first, so that a remote-backed
 * dialog base is initialized before its definitions are read. AddOrUpdateDialog changes memory
 * only; callers persist by calling SaveAll, which rewrites the save list and asks
 * IGameDataProvider to save.
 */
using System.Collections.Generic;
using System.Linq;
using Core.SaveSystem;
using Db.Dialogs;
using Db.Utils;
using Game.Core.Uids;
using Game.Dialogs.Domain;
using Game.Dialogs.Factories;
using UnityEngine;
using Zenject;

namespace Game.Dialogs.Application
{
    /// <summary>
    /// Репозиторий диалогов: загружает определения из Db, хранит состояния в памяти и сохраняет/загружает через IGameDataProvider.
    /// </summary>
    public sealed class DialogRepository : IDialogRepository, IInitializable
    {
        private readonly IGameDataProvider _gameDataProvider;
        private readonly IDialogBase _dialogBase;
        private readonly IDialogFactory _dialogFactory;

        private readonly Dictionary<Uid, Dialog> _dialogs = new();
        private readonly Dictionary<Uid, int> _orderIndex = new(); // порядок диалогов в Db (для прогрессии)

        public DialogRepository(
            IGameDataProvider gameDataProvider,
            IDialogBase dialogBase,
            IDialogFactory dialogFactory)
        {
            _gameDataProvider = gameDataProvider;
            _dialogBase = dialogBase;
            _dialogFactory = dialogFactory;
        }

        public void Initialize()
        {
            // Инициализируем DialogBase (если он наследует IRemoteBase)
            if (_dialogBase is IRemoteBase remoteBase)
            {
                remoteBase.Initialize();
            }

            LoadAll();
        }

        public Dialog GetDialog(Uid dialogId)
        {
            // TryGetValue leaves dialog as null when the id is unknown, so callers receive null
            // rather than an exception.
            _dialogs.TryGetValue(dialogId, out var dialog);
            return dialog;
        }

        public IReadOnlyCollection<Dialog> GetAllDialogs()
        {
            // Returns a copied list, so callers can enumerate it while the repository changes.
            return _dialogs.Values.ToList();
        }

        public IReadOnlyList<Dialog> GetDialogsBySpeakerOrdered(Uid speakerCharacterId)
        {
            // Filters by speaker and sorts by position in the Db definitions, with dialogs that
            // have no index sorted last. For definitions A (speaker X), B (speaker Y) and C
            // (speaker X), the indexes are 0, 1 and 2, and speaker X gets A then C.
            return _dialogs.Values
                .Where(d => d.SpeakerCharacterId == speakerCharacterId)
                .OrderBy(d => _orderIndex.TryGetValue(d.DialogId, out var idx) ? idx : int.MaxValue)
                .ToList();
        }

        public void AddOrUpdateDialog(Dialog dialog)
        {
            if (dialog == null)
            {
                Debug.LogWarning("[DialogRepository] Попытка добавить null диалог");
                return;
            }

            _dialogs[dialog.DialogId] = dialog;
        }

        public void SaveAll()
        {
            var data = _gameDataProvider.Data;

            // The save list is cleared and rebuilt from every dialog in memory, so it mirrors the
            // whole dictionary, including dialogs that were never started.
            data.dialogs.Clear();

            foreach (var dialog in _dialogs.Values)
            {
                data.dialogs.Add(new DialogSaveData
                {
                    dialogId = dialog.DialogId,
                    status = (int)dialog.Status,
                    currentLineIndex = dialog.CurrentLineIndex,
                    version = 1
                });
            }

            _gameDataProvider.Save();
        }

        public void LoadAll()
        {
            // 1. Загружаем определения диалогов из Db и создаем состояния в памяти
            _dialogs.Clear();
            _orderIndex.Clear();

            var definitions = _dialogBase.GetAll();
            for (var i = 0; i < definitions.Length; i++)
            {
                var def = definitions[i];
                var dialog = _dialogFactory.CreateDialog(def);
                _dialogs[dialog.DialogId] = dialog;
                // The index i records Db order, which GetDialogsBySpeakerOrdered uses for
                // progression.
                _orderIndex[dialog.DialogId] = i;
            }

            Debug.Log($"[DialogRepository] Загружено {_dialogs.Count} диалогов из базы");

            // 2. Загружаем состояния из сохранения
            var savedDialogs = _gameDataProvider.Data.dialogs;
            if (savedDialogs == null || savedDialogs.Count == 0)
            {
                // Если сохранения нет - используем состояния по умолчанию из Db
                return;
            }

            foreach (var saveData in savedDialogs)
            {
                // Saved entries without a definition are logged and skipped, and a dialog with no
                // saved entry keeps the default state built above.
                var definition = _dialogBase.GetDialog(saveData.dialogId);
                if (definition == null)
                {
                    Debug.LogWarning($"[DialogRepository] Не найдено определение для диалога {saveData.dialogId}");
                    continue;
                }

                var dialog = _dialogFactory.CreateDialogFromSave(definition, saveData);
                // The rebuilt dialog replaces the default one under the same id and leaves
                // _orderIndex untouched.
                _dialogs[dialog.DialogId] = dialog;
            }

            Debug.Log($"[DialogRepository] Применено сохранение диалогов: {savedDialogs.Count} записей");
        }
    }
}
