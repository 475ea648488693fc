/*
 * Drives the cooking station end to end through a started Play. One path goes through the UI, from
 * opening the menu to taking the dish with a plate; the others call RecipeCookingDomain and the
 * station's State directly. Every service is resolved from the scene's Zenject container, and
 * ingredients reach the station either by an inventory drag or by TryInsert. Stations finish on
 * the UTC clock rather than by frames, so Elapse moves every pending finish time back and then
 * runs one frame so the tick can emit dishes. DishCookedSignal subscriptions on the SignalBus
 * count the dishes made.
 */
using System.Collections.Generic;
using System.Linq;
using Core.IdMapping;
using Game.Currency;
using Game.Inventory;
using Game.Stations;
using Game.Stations.Signals;
using Xunit;
using Zenject;

namespace Game.Tests
{
    public sealed class CookingTests
    {
        [Fact]
        public void CookDish_FromTheMenuToThePlayersInventory()
        {
            using var play = new Play();
            // Three tomatoes for a recipe of two, so one should remain after the drag; the single
            // plate is what later carries the dish out.
            Give(play, "C_Tomato", 3);
            Give(play, "C_Plate", 1);
            var cooked = new List<DishCookedSignal>();
            // Every DishCookedSignal is collected, so the Single below proves that exactly one
            // dish was cooked.
            Get<SignalBus>(play).Subscribe<DishCookedSignal>(cooked.Add);

            var menu = play.Do("press E", "ui");
            Assert.Contains("dish-name \"Salad\"", menu);
            Assert.Contains("dish-name \"Stew\"", menu);
            // The recipe that opens is Salad's, as the DishId check below confirms; 0/2 shows that
            // none of its two tomatoes is inserted yet.
            var recipe = play.Do("tap dish-button", "ui");
            Assert.Contains("amount-label \"0/2\"", recipe);
            Assert.Contains("[InventoryView]", recipe);

            // Only the shortfall moves: 2 of the 3 tomatoes.
            Assert.Contains("amount-label \"2/2\"", play.Do("drag inventory-item#10 ingredient-drop-zone", "ui"));
            Assert.Equal(1, Count(play, "C_Tomato"));
            // The count stops at the dish's maximum of 3.
            Assert.Contains("dish-amount-label \"0/3\"", play.Do("tap dish-count-plus-button", "tap dish-count-plus-button", "tap dish-count-plus-button", "ui"));
            // Three plus taps reach the cap of 3 and two minus taps bring it down to 1, so a
            // single salad is cooked.
            play.Do("tap dish-count-minus-button", "tap dish-count-minus-button", "tap cook-button");
            // Two seconds is the salad's cook time, so one shift finishes this one-dish batch.
            Elapse(play, 2000);
            Assert.Equal(Uid("DISH_Salad"), Assert.Single(cooked).DishId);

            // No plate held: nothing is taken, and the window says why.
            Assert.Contains("warning-label \"Чтобы забрать блюдо нужна Plate в руке\"", play.Do("15", "tap cook-button", "ui"));
            Assert.Equal(0, Count(play, "C_Salad"));

            // Escape closes the window and Alpha2 selects the second hotbar cell, where the plate
            // sits behind the remaining tomato; E at the station then hands over the salad for the
            // plate.
            play.Do("press Escape", "press Alpha2", "press E");
            Assert.Equal(1, Count(play, "C_Salad"));
            Assert.Equal(0, Count(play, "C_Plate"));
            // Taking the dish empties the station's output, so it cannot be collected twice.
            Assert.Empty(Cooking(play).State.Output);
        }

        [Fact]
        public void CookingStation_IgnoresEWhileCooking_AndKeepsItsStateOverARestart()
        {
            // Not a using declaration because play is reassigned by Restart: finally disposes
            // whichever instance is current, and Restart itself disposes the first host.
            var play = new Play();
            try
            {
                // Two tomatoes are exactly one salad's worth; 2000 ms and a count of 1 start a
                // single dish.
                Cooking(play).TryInsert(Uid("C_Tomato"), 2);
                Assert.True(Get<RecipeCookingDomain>(play).TryStartCooking(Cooking(play), Uid("DISH_Salad"), 2000, 1));
                // The save is written while cooking is under way, so the restart below reads a
                // processing station.
                Get<StationFacade>(play).Save();

                // While the station is processing, E does not open the menu view.
                Assert.DoesNotContain("MenuView]", play.Do("press E", "ui"));

                play = play.Restart();
                // The restarted game reads the saved state, so the station is still processing.
                Assert.True(Cooking(play).State.IsProcessing);
                // Elapse also shifts the restored finish time, so 2000 ms completes the dish after
                // the restart.
                Elapse(play, 2000);
                Assert.Equal(1, Cooking(play).State.Output[Uid("C_Salad")]);
                Assert.False(Cooking(play).State.IsProcessing);
            }
            finally
            {
                play.Dispose();
            }
        }

        [Fact]
        public void TryStartCooking_RefusesShortIngredients_AndSpendsNothing()
        {
            using var play = new Play();
            var station = Cooking(play);
            var domain = Get<RecipeCookingDomain>(play);
            station.TryInsert(Uid("C_Tomato"), 3);

            // Two salads need 4 tomatoes; a count of 0 is refused as well.
            Assert.False(domain.TryStartCooking(station, Uid("DISH_Salad"), 2000, 2));
            Assert.False(domain.TryStartCooking(station, Uid("DISH_Salad"), 2000, 0));
            // Neither refusal took anything: all three tomatoes are still in the station's input.
            Assert.Equal(3, station.State.Input[Uid("C_Tomato")]);
            Assert.False(station.State.IsProcessing);
        }

        [Fact]
        public void TickService_EmitsOneDishAStep_UntilTheBatchIsDone()
        {
            using var play = new Play();
            var station = Cooking(play);
            var cooked = new List<DishCookedSignal>();
            Get<SignalBus>(play).Subscribe<DishCookedSignal>(cooked.Add);
            station.TryInsert(Uid("C_Tomato"), 4);
            // Four tomatoes cover two salads; 2000 ms is the time for each dish, not for the
            // batch.
            Get<RecipeCookingDomain>(play).TryStartCooking(station, Uid("DISH_Salad"), 2000, 2);

            // Halfway through the first dish nothing is emitted yet.
            Elapse(play, 1000);
            Assert.Empty(cooked);
            Elapse(play, 1000);
            // After the full 2000 ms one salad is out and one is still to go, so the station keeps
            // processing.
            Assert.Equal(1, station.State.Output[Uid("C_Salad")]);
            Assert.Equal(1, station.State.ProcessRemainingCount);
            Assert.True(station.State.IsProcessing);
            // The second dish needs its own 2000 ms; after it the batch ends with two salads and
            // two signals.
            Elapse(play, 2000);
            Assert.Equal(2, station.State.Output[Uid("C_Salad")]);
            Assert.False(station.State.IsProcessing);
            Assert.Equal(2, cooked.Count);

            // The station's view shows the ready dishes, its timer hidden.
            var root = UnityEngine.GameObject.Find("ST_Cooking").transform.Find("CookingView/Root");
            Assert.True(root.gameObject.activeInHierarchy);
            Assert.False(root.Find("Timer").gameObject.activeSelf);
        }

        /// <summary>
        /// Every lookup goes through this Play's scene container, so each test sees only its own
        /// host's services.
        /// </summary>
        private static T Get<T>(Play play) => play.Host.Scene.Container.Resolve<T>();

        /// <summary>
        /// Maps a string id such as C_Tomato to its Uid, creating the mapping on first use.
        /// </summary>
        private static Core.Uids.Uid Uid(string id) => UidMappingService.GetOrCreateUid(id);

        /// <summary>
        /// The cooking station as an IStation, looked up through StationFacade by its ST_Cooking
        /// id.
        /// </summary>
        private static IStation Cooking(Play play) => Get<StationFacade>(play).Resolve(Uid("ST_Cooking"));

        /// <summary>
        /// Adds to the player's currencies, which is how tomatoes and plates end up in the player's
        /// inventory cells.
        /// </summary>
        private static void Give(Play play, string currency, long amount) =>
            Get<ICurrencyService>(play).AddPlayer(new CurrencyAmount(Uid(currency), amount));

        private static long Count(Play play, string currency)
        {
            Get<IInventoryService>(play).TryGetInventory(Uid("INV_Player"), out var inventory);
            // Sums over every non-empty cell of that currency, so a stack split over several cells
            // counts in full; a currency with no cells gives 0.
            return inventory.Cells.Where(c => !c.IsEmpty && c.Currency.Uid == Uid(currency)).Sum(c => c.Currency.Value);
        }

        /// <summary>
        /// Stations finish on the real UTC clock, which frames don't move: moves their finish
        /// times back as if <paramref name="ms"/> had passed, then runs a frame.
        /// </summary>
        private static void Elapse(Play play, long ms)
        {
            // Only stations with a finish time above zero are shifted, so a station with no finish
            // set stays at zero.
            foreach (var station in Get<StationFacade>(play).GetAll().Where(s => s.State.FinishUnixTimeMs > 0))
            {
                // Moving the finish earlier by ms has the same effect as ms passing: a finish 2000
                // ms ahead becomes due now when ms is 2000.
                station.State.FinishUnixTimeMs -= ms;
            }

            // One frame lets the tick see the due finish and emit the dish.
            play.Do("1");
        }
    }
}
