/*
 * Checks that each remote config asset loads under its name into its data type by reading one
 * known value from each. Load fetches the asset from RemoteConfigAssets by name, casts it to
 * DataBase<T> and returns its data field. If the name holds an asset of another type, the cast
 * throws and the test fails there.
 */
using Db.Assets;
using Db.Characters;
using Db.Containers;
using Db.Currencies;
using Db.Dialogs;
using Db.DishMenu;
using Db.Gatherable;
using Db.Inventories;
using Db.MeatRecycling;
using Db.OrderStation;
using Db.Quests;
using Db.Stations;
using Db.Weapons;
using Game.Core.Uids;
using Game.Currency;
using Plugins.Libs.UnityGoogleSheetsDatabase.Runtime;
using Xunit;

namespace Game.Tests
{
    public sealed class DataTests
    {
        [Fact]
        public void EveryConfig_LoadsThroughTheAssetLoader()
        {
            // The Play is never read; it only keeps a started host alive for the length of the
            // test.
            using var play = new Play();

            Assert.Equal(ECurrencyType.Money, Load<CurrenciesDataVo>("CurrenciesData").currencies[0].type);
            Assert.Equal(25, Load<InventoriesDataVo>("InventoryData").inventories[0].cellsAmount);
            Assert.Equal(5, Load<ContainersDataVo>("ContainersData").containers[0].childCurrencies[0].capacity);
            Assert.Equal(2.5f, Load<WeaponsDataVo>("WeaponsData").weapons[1].range);
            Assert.Equal(2, Load<DishMenuDataVo>("DishMenuData").dishes[0].cookTime);
            Assert.Equal(EStationType.Cooking, Load<StationsDataVo>("StationsData").stations[0].type);
            Assert.Equal(1, Load<MeatRecyclingDataVo>("MeatRecyclingData").meatRecyclingLevels[0].stationLevel);
            Assert.Equal(8, Load<OrderStationTimingsVo>("OrderStationTimingsData").acceptOrderTimeoutSeconds);
            Assert.Equal("Welcome to the tavern", Load<QuestsDataVo>("QuestsData").quests[0].name);
            Assert.Equal(3, Load<DialogsDataVo>("DialogData").dialogs[0].lines.Length);
            // The character list is expected to load empty, so this checks the asset's shape
            // rather than any entry.
            Assert.Empty(Load<CharactersDataVo>("CharacterData").characters);
            Assert.Equal((Uid)3u, Load<GatherableDataVo>("GatherableData").gatherables[0].currencyId);
        }

        private static T Load<T>(string name)
        {
            // A direct cast rather than as: an asset of the wrong type fails with an
            // InvalidCastException instead of giving a null data.
            return ((DataBase<T>)RemoteConfigAssets.Get(name)).data;
        }
    }
}
