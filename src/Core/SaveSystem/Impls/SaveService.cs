using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Core.SaveSystem.Impls
{
    /// <summary>
    /// GameData goes to JSON, is encrypted and written as one file; Load reverses it, or gives a
    /// new GameData when there is no file.
    /// </summary>
    public class SaveService : ISaveService
    {
        private const string SaveFileName = "save.dat";

        private static readonly JsonSerializerSettings Settings = new()
        {
            Converters = { new Vector3Converter() }
        };

        private readonly IFileService _fileService;
        private readonly IEncryptionService _encryptionService;

        public SaveService(IFileService fileService, IEncryptionService encryptionService)
        {
            _fileService = fileService;
            _encryptionService = encryptionService;
        }

        public void Save(GameData data)
        {
            var json = JsonConvert.SerializeObject(data, Settings);
            _fileService.Write(SaveFileName, _encryptionService.Encrypt(json));
        }

        public GameData Load()
        {
            if (!_fileService.Exists(SaveFileName))
            {
                return new GameData();
            }

            var json = _encryptionService.Decrypt(_fileService.Read(SaveFileName));
            return JsonConvert.DeserializeObject<GameData>(json, Settings) ?? new GameData();
        }

        public void Delete()
        {
            _fileService.Delete(SaveFileName);
        }

        /// <summary>
        /// Writes a Vector3 as x, y and z only; its computed properties would otherwise be
        /// serialized too.
        /// </summary>
        private sealed class Vector3Converter : JsonConverter<Vector3>
        {
            public override void WriteJson(JsonWriter writer, Vector3 value, JsonSerializer serializer)
            {
                new JObject { ["x"] = value.x, ["y"] = value.y, ["z"] = value.z }.WriteTo(writer);
            }

            public override Vector3 ReadJson(JsonReader reader, Type objectType, Vector3 existingValue,
                bool hasExistingValue, JsonSerializer serializer)
            {
                var obj = JObject.Load(reader);
                return new Vector3((float)obj["x"], (float)obj["y"], (float)obj["z"]);
            }
        }
    }
}
