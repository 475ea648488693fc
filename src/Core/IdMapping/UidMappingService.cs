using System;
using System.Collections.Generic;
using System.IO;
using Game.Core.Uids;
using Newtonsoft.Json;
using UnityEngine;

namespace Core.IdMapping
{
    /// <summary>
    /// Сервис для сопоставления custom id (string) и Uid (int).
    /// </summary>
    public class UidMappingService
    {
        // Имя файла и директории
        private const string FILE_NAME = "uid-mapping.json";
        /// <summary>
        /// Runtime and project paths both end in ProjectData/uid-mapping.json; only the root folder
        /// differs.
        /// </summary>
        private const string DIRECTORY_NAME = "ProjectData";

        // Файлы:
        // Полный путь к файлу (runtime, в Application.persistentDataPath/DIRECTORY_NAME/FILE_NAME)
        private static string _runtimeFilePath;

        // Project (Editor) файл, расположенный в Assets/DIRECTORY_NAME/FILE_NAME
        private static string _projectFilePath;

        // Readonly файл из StreamingAssets/ProjectData/FILE_NAME
        private static string _streamingFilePath;

        // Словарь mapping: customId -> Uid
        private static Dictionary<string, uint> _map;


        /// <summary>
        /// Each construction re-runs Init, which rebuilds the static map from disk and rewrites the
        /// runtime file.
        /// </summary>
        public UidMappingService()
        {
            Init();
        }
        /// <summary>
        /// Инициализация и загрузка маппинга из файла.
        /// </summary>
        private static void Init()
        {
            // The project path is only stored; nothing in this class reads or writes it.
            _projectFilePath = Path.Combine(Application.dataPath, DIRECTORY_NAME, FILE_NAME);
            _runtimeFilePath = Path.Combine(Application.persistentDataPath, DIRECTORY_NAME, FILE_NAME);
            _streamingFilePath = Path.Combine(Application.streamingAssetsPath, DIRECTORY_NAME, FILE_NAME);

            // LoadMap always ends by saving, so after Init the runtime file exists and holds the
            // merged map.
            LoadMap();
        }


        /// <summary>
        /// Возвращает нужный Uid по customId.
        /// Если customId ещё не сопоставлен, создаёт новый Uid, записывает его в файл и возвращает.
        /// </summary>
        public static Uid GetOrCreateUid(string customId)
        {
            // Null, empty and whitespace-only ids are rejected before any lookup or file access.
            if (string.IsNullOrWhiteSpace(customId))
                throw new ArgumentException("customId не может быть пустым!", nameof(customId));

            // The static methods may run before any instance exists, so the map is loaded lazily
            // here.
            if (_map == null)
                Init();

            if (_map.TryGetValue(customId, out uint value))
                return (Uid)value;

            // A generated value that is already mapped to another id is skipped, so no two custom
            // ids share a Uid.
            Uid newUid = UidGenerator.Next();

            // Убедимся, что такого Uid ещё нет
            while (_map.ContainsValue((uint)newUid))
                newUid = UidGenerator.Next();

            uint uintvalue = (uint)newUid;
            _map[customId] = uintvalue;

            // Every new mapping is written to disk at once; a write failure throws after the map
            // has already changed in memory.
            SaveChanges();

            return newUid;
        }

        /// <summary>
        /// Возвращает customId по Uid или null, если сопоставления нет.
        /// </summary>
        public static string GetCustomId(Uid uid)
        {
            if (_map == null)
                Init();

            uint uintValue = (uint)uid;

            // Linear scan over all entries; if several ids held the same value, whichever the
            // dictionary yields first is returned.
            foreach (KeyValuePair<string, uint> kv in _map)
                if (kv.Value == uintValue)
                    return kv.Key;

            return null;
        }

        /// <summary>
        /// Загружает маппинг из файла(-ов).
        /// Последовательность загрузки:
        /// 1) readonly (StreamingAssets/ProjectData)
        /// 2) runtime (persistentDataPath)
        /// Значения из runtime файла переопределяют значения из readonly файла.
        /// </summary>
        private static void LoadMap()
        {
            // Later sources overwrite earlier ones key by key, so a runtime entry replaces a
            // readonly entry with the same custom id.
            _map = new Dictionary<string, uint>();

            // Загрузка из readonly файла (если есть). Его данные загружаются первыми,
            // чтобы runtime файл переопределял readonly.
            if (!string.IsNullOrEmpty(_streamingFilePath) && File.Exists(_streamingFilePath))
            {
                string streamingJson = File.ReadAllText(_streamingFilePath);
                // A file holding the JSON literal null deserializes to null and is ignored;
                // malformed JSON throws out of LoadMap.
                Dictionary<string, uint> streamingMap = JsonConvert.DeserializeObject<Dictionary<string, uint>>(streamingJson);

                if (streamingMap != null)
                    foreach (KeyValuePair<string, uint> kv in streamingMap)
                        _map[kv.Key] = kv.Value;
            }

            // runtime - последний

            if (File.Exists(_runtimeFilePath))
            {
                string runtimeJson = File.ReadAllText(_runtimeFilePath);
                Dictionary<string, uint> runtimeMap = JsonConvert.DeserializeObject<Dictionary<string, uint>>(runtimeJson);

                if (runtimeMap != null)
                    foreach (KeyValuePair<string, uint> kv in runtimeMap)
                        _map[kv.Key] = kv.Value;
            }

            // The generator is told the largest loaded value so new Uids can be moved past it;
            // with values 3, 7 and 5 the max is 7.
            if (_map.Count > 0)
            {
                // Определяем максимальный загруженный Uid и корректируем генератор.
                uint maxLoaded = 0u;

                foreach (uint uintvalue in _map.Values)
                    if (uintvalue > maxLoaded)
                        maxLoaded = uintvalue;

                UidGenerator.UpdateMaxLoadedUid((Uid)maxLoaded);

                // Обновляем генератор, если загруженный Uid больше текущего значения.
                UidGenerator.RewriteUidIfLoadedGreater();
            }
            else
                // Если маппинг пуст — обнуляем генератор
                UidGenerator.UpdateMaxLoadedUid(Uid.Empty);

            // Saving after loading copies readonly entries into the runtime file, so they persist
            // there even if the readonly file changes later.
            SaveChanges();
        }

        /// <summary>
        /// Сохраняет текущий маппинг в runtime файл.
        /// </summary>
        private static void SaveChanges()
        {
            string json = JsonConvert.SerializeObject(_map, Formatting.Indented);

            // Убедимся, что каталог для runtime файла существует
            string runtimeDir = Path.GetDirectoryName(_runtimeFilePath);

            // Creates ProjectData under persistentDataPath on first save; WriteAllText would fail
            // if the folder were missing.
            if (!string.IsNullOrEmpty(runtimeDir) && !Directory.Exists(runtimeDir))
                Directory.CreateDirectory(runtimeDir);

            File.WriteAllText(_runtimeFilePath, json);
        }

        /// <summary>
        /// Принудительно сохраняет маппинг в runtime файл.
        /// </summary>
        public static void Persist()
        {
            if (_map == null)
                Init();

            SaveChanges();
        }

        /// <summary>
        /// Очищает в памяти маппинг (customId -> Uid) и принудительно сохраняет пустое значение в runtime файл.
        /// Также обнуляет в памяти значение счётчика Uid.
        /// </summary>
        public static void ClearAndPersist()
        {
            // Если пути ещё не инициализированы, попробуем инициализировать на основе Application данных
            if (string.IsNullOrEmpty(_runtimeFilePath) || string.IsNullOrEmpty(_projectFilePath))
            {
                // The streaming path is not set here, so a later load that relies on it must go
                // through Init.
                _projectFilePath = Path.Combine(Application.dataPath, DIRECTORY_NAME, FILE_NAME);
                _runtimeFilePath = Path.Combine(Application.persistentDataPath, DIRECTORY_NAME, FILE_NAME);
            }

            // The map is replaced rather than cleared, so later lookups start from empty without
            // reloading the files.
            _map = new Dictionary<string, uint>();

            // Сбросим генератор Uid до начального состояния
            UidGenerator.UpdateMaxLoadedUid(Uid.Empty);
            // Resetting the generator and then saving leaves the runtime file as an empty JSON
            // object.
            UidGenerator.RewriteUidIfLoadedGreater();

            SaveChanges();
        }
    }
}
