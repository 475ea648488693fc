/*
 * Checks what a new game writes and that a save survives a restart. The first test reads save.dat
 * and the uid mapping file under play.DataPath. The second adds an entry to each list of GameData,
 * saves, restarts, and compares the reloaded data as JSON with the JSON captured before the
 * restart.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Core.IdMapping;
using Core.SaveSystem;
using Db.Teleport;
using Game.Core.Uids;
using Game.Teleport.Signals;
using Newtonsoft.Json;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public sealed class SaveTests
    {
        [Fact]
        public void NewGame_GivesMoneyAndTheFirstQuestAndWritesAnEncryptedSave()
        {
            using var play = new Play();

            var ui = play.Do("10", "ui");

            Assert.Contains("balance-amount \"100\"", ui);
            Assert.Contains("tracker-quest-name \"Welcome to the tavern\"", ui);
            // The first start clears isFirstLaunch. The raw save text must not show the field
            // name, because the file is encrypted rather than plain JSON.
            Assert.False(play.Host.Scene.Container.Resolve<IGameDataProvider>().Data.isFirstLaunch);
            Assert.DoesNotContain("isFirstLaunch", File.ReadAllText(Path.Combine(play.DataPath, "save.dat")));
            var mapping = Path.Combine(play.DataPath, "ProjectData", "uid-mapping.json");
            var mapped = JsonConvert.DeserializeObject<Dictionary<string, uint>>(File.ReadAllText(mapping));
            // A new custom id gets a Uid above every value in the mapping file, so new ids cannot
            // collide with the mapped ones.
            Assert.True((uint)UidMappingService.GetOrCreateUid("X_NewId") > mapped.Values.Max());
        }

        [Fact]
        public void Continue_BringsBackEveryListOfTheSave()
        {
            var play = new Play();
            // The tomato (210 degrees), then Lilith (270 degrees): wallet, inventory, quest and dialog.
            play.Do("10", "axis \"Mouse X\" 3 35", "press E", "axis \"Mouse X\" 3 10", "press E", "10");
            var provider = play.Host.Scene.Container.Resolve<IGameDataProvider>();
            var data = provider.Data;
            // Hand-built entries with arbitrary Uids; they only need to come back unchanged.
            data.stations.Add(new StationSaveData
            {
                stationId = (Uid)41u,
                lastCookDishId = (Uid)71u,
                output = { new StationCurrencyData { currencyId = (Uid)9u, value = 1 } },
                briquetteWeights = { new BriquetteWeightData { index = 0, weight = 70 } },
            });
            data.placedObjects.Add(new PlacedObjectSaveData { instanceId = "placed-1", currencyId = (Uid)11u, position = new Vector3(1.5f, 0f, 2.25f), yawDeg = 90f });
            data.removedScenePlaceables.Add("scene-table");
            data.teleportedObjects.Add(new TeleportedObjectSaveData { targetKind = TeleportTargetKind.Player, destination = ETeleportLocationId.TavernaBar });
            // Saves explicitly so that the added entries are on disk, then takes the expected
            // JSON.
            provider.Save();
            var saved = JsonConvert.SerializeObject(data);

            using var again = play.Restart();

            var ui = again.Do("10", "ui");
            // Equal JSON means every field and list came back with the same values in the same
            // order.
            Assert.Equal(saved, JsonConvert.SerializeObject(again.Host.Scene.Container.Resolve<IGameDataProvider>().Data));
            Assert.Contains("balance-amount \"100\"", ui);
            // An objective counter reads 1/1 again after loading.
            Assert.Contains("\"1/1\"", ui);
        }
    }
}
