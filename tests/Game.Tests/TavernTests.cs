/*
 * Drives a Play session with key, axis and frame commands, then checks OrderStationDomain's
 * predicates on the live order-table station and the UI dump. Id turns custom ids into Uids for
 * comparison with game state. Until polls ten frames at a time. Elapse forces a wall-clock step to
 * end. The first three tests go through the scene. The last builds its own Station and calls the
 * domain's steps directly, so nothing in the scene advances it between calls.
 */
using System;
using System.Text;
using Core.IdMapping;
using Game.Core.Uids;
using Game.Currency;
using Game.Inventory.Abstractions;
using Game.Quests.Application;
using Game.Stations;
using Game.Stations.Signals;
using Game.Tavern;
using UnityEngine;
using Xunit;
using Zenject;

namespace Game.Tests
{
    /// <summary>
    /// The tavern switch, a visitor's order at the order table, and OrderStationDomain's steps.
    /// The player starts facing the cooking station: tavern_main is 150 degrees to the right, the
    /// order table 60.
    /// </summary>
    public sealed class TavernTests
    {
        /// <summary>
        /// Read against the summary, value 3 turns six degrees a frame: 25 frames give the 150 to
        /// the switch, and the 15 frames back to the left take 90 off, leaving the table at 60.
        /// </summary>
        private const string TurnToSwitch = "axis \"Mouse X\" 3 25";
        private const string TurnSwitchToTable = "axis \"Mouse X\" -3 15";

        /// <summary>
        /// Tests compare Uids built here with Uids the game stores, so they rely on the mapping
        /// giving one Uid per custom id.
        /// </summary>
        private static Uid Id(string customId) => UidMappingService.GetOrCreateUid(customId);

        /// <summary>
        /// The station comes from the scene's StationFacade, so its State is the one the running
        /// game advances, not a copy.
        /// </summary>
        private static IStation Table(Play play) => play.Host.Scene.Container.Resolve<StationFacade>().Resolve(Id("ST_OrderTable_1"));

        /// <summary>
        /// The view is found by object name and exposes the visitor and the dish currently at the
        /// table.
        /// </summary>
        private static OrderStationView TableView() => GameObject.Find("ST_OrderTable").GetComponent<OrderStationView>();

        /// <summary>
        /// Runs frames until the condition holds, at most maxFrames.
        /// </summary>
        private static bool Until(Play play, Func<bool> condition, int maxFrames)
        {
            // Each pass runs ten frames, so i counts frames and 900 allows up to 90 passes. The
            // condition is checked before each pass, so one that already holds costs no frames.
            for (var i = 0; i < maxFrames && !condition(); i += 10)
            {
                play.Do("10");
            }

            // Checked again after the loop, so the caller learns whether it held and not merely
            // that the frame budget ran out.
            return condition();
        }

        /// <summary>
        /// Eating and cleaning run on the wall clock: this ends the running step without a real wait.
        /// </summary>
        private static void Elapse(IStation station) => station.State.FinishUnixTimeMs = 1;

        [Fact]
        public void Switch_OpensTheTavern_AndClosingLetsTheTableGoInactiveOnceFree()
        {
            // Collects every message above Log and Warning (errors, asserts, exceptions) so the
            // end of the test can look for navigation errors.
            var errors = new StringBuilder();
            Action<LogType, string> onLog = (type, message) =>
            {
                if (type != LogType.Log && type != LogType.Warning)
                {
                    errors.AppendLine(message);
                }
            };
            // Subscribed before Play is built, so messages from startup are caught too.
            Debug.Logged += onLog;
            using var play = new Play();
            var tavern = play.Host.Scene.Container.Resolve<ITavernStateService>();
            var domain = play.Host.Scene.Container.Resolve<OrderStationDomain>();
            var table = Table(play);
            Assert.True(domain.IsInactive(table));

            // Ten frames to settle, a turn to the switch, E and five frames; opening the tavern
            // moves the table from inactive to waiting for a visitor.
            play.Do("10", TurnToSwitch, "press E", "5");
            Assert.True(tavern.IsOpen);
            Assert.True(domain.IsWaitingForVisitor(table));
            Assert.True(Until(play, () => domain.IsWaitingForPlayer(table), 900));

            // E at the switch again closes the tavern, but the table stays active while a visitor
            // is still seated.
            play.Do("press E", "5");
            Assert.False(tavern.IsOpen);
            Assert.False(domain.IsInactive(table));

            // The seated visitor leaves when its wait runs out; then the table goes inactive and no one comes.
            Assert.True(Until(play, () => domain.IsInactive(table), 900));
            // 600 further frames show that no new visitor is seated at a closed tavern.
            play.Do("600");
            Assert.Null(TableView().CurrentVisitor);
            Assert.True(domain.IsInactive(table));
            Debug.Logged -= onLog;
            // The error log must not mention SetDestination, which a visitor's movement would
            // report while the table winds down.
            Assert.DoesNotContain("SetDestination", errors.ToString());
        }

        [Fact]
        public void Order_AcceptDeliverEatPay_ThenThePlateFreesTheTable()
        {
            using var play = new Play();
            var container = play.Host.Scene.Container;
            var domain = container.Resolve<OrderStationDomain>();
            var table = Table(play);
            // Q_Kitchen is active with its cook objective already advanced, so the clean at the
            // end completes the quest.
            container.Resolve<IQuestService>().ActivateQuest(Id("Q_Kitchen"));
            container.Resolve<IQuestService>().AddObjectiveProgress(Id("Q_Kitchen"), Id("OBJ_Kitchen_Cook"), 1);
            // Three salads in the player's inventory; one delivery leaves the count of 2 checked
            // below.
            container.Resolve<ICurrencyInventoryService>().AddCurrency(Id("INV_Player"), new CurrencyAmount(Id("C_Salad"), 3));
            OrderDishDeliveredSignal? delivered = null;
            container.Resolve<SignalBus>().Subscribe<OrderDishDeliveredSignal>(s => delivered = s);

            play.Do("10", TurnToSwitch, "press E", "5", TurnSwitchToTable);
            Assert.True(Until(play, () => domain.IsWaitingForPlayer(table), 900));
            // The ordered dish is held in ActiveProcessId; here it is salad, as SelectRandomDish
            // also gives in the domain test.
            Assert.Equal(Id("C_Salad"), table.State.ActiveProcessId);

            // E at the table accepts the order.
            play.Do("press E", "5");
            Assert.True(domain.IsWaitingForDish(table));

            // Alpha1, then E at the table, delivers; the signal carries salad and the stack drops
            // from 3 to 2.
            var ui = play.Do("press Alpha1", "5", "press E", "5", "ui");
            Assert.Equal(Id("C_Salad"), delivered?.DishCurrencyId);
            Assert.Contains("item-count \"2\"", ui);
            Assert.True(domain.IsEating(table));

            // Eating runs on the wall clock, so it is ended by force instead of waited out.
            Elapse(table);
            ui = play.Do("5", "ui");
            Assert.True(domain.IsCleaning(table));
            // Payment raises the balance from 100 to 108.
            Assert.Contains("balance-amount \"108\"", ui);
            // The popup shows "+" above "8 монет"; carriage returns are stripped so the
            // newline-and-indent layout matches on any line-ending convention.
            Assert.Contains("- \"+\"\n      - \"8 монет\"", ui.Replace("\r", ""));
            Assert.Equal("EmptyPlate(Clone)", TableView().CurrentDish?.name);

            // The plate stands on the table's top: taken at once, within the cleaning, it clears the table.
            var kitchen = container.Resolve<IQuestService>().GetQuest(Id("Q_Kitchen"));
            // Tilting the view for five frames brings the plate under the crosshair before E picks
            // it up.
            Assert.Contains("looking at EmptyPlate(Clone)", play.Do("axis \"Mouse Y\" 1.5 5", "where"));
            play.Do("press E", "5");
            Assert.Null(TableView().CurrentDish);
            // Taking the plate completes the Clean objective, and with cooking already counted the
            // whole quest completes.
            Assert.True(kitchen.Objectives.Find(o => o.Type == Db.Quests.ObjectiveType.Clean).IsCompleted);
            Assert.Equal(Game.Quests.Domain.QuestStatus.Completed, kitchen.Status);
            // Once cleared, the table takes a new visitor within 900 frames.
            Assert.True(Until(play, () => domain.IsWaitingForPlayer(table), 900));
        }

        [Fact]
        public void Visitor_LeavesWithoutPaying_WhenTheOrderIsNotAcceptedOrNotDeliveredInTime()
        {
            using var play = new Play();
            var domain = play.Host.Scene.Container.Resolve<OrderStationDomain>();
            var table = Table(play);
            play.Do("10", TurnToSwitch, "press E", "5", TurnSwitchToTable);

            // Not accepted in 8 s.
            Assert.True(Until(play, () => domain.IsWaitingForPlayer(table), 900));
            // Kept so that a later check can prove the next visitor is a new object.
            var first = TableView().CurrentVisitor;
            // After 450 frames the visitor is still waiting; 40 more pass the limit, so the wait
            // ends somewhere between the two.
            play.Do("450");
            Assert.True(domain.IsWaitingForPlayer(table));
            play.Do("40");
            Assert.True(domain.IsWaitingForVisitor(table));

            // Accepted, not delivered in 10 s.
            Assert.True(Until(play, () => domain.IsWaitingForPlayer(table), 900));
            Assert.NotSame(first, TableView().CurrentVisitor);
            // After acceptance, 570 frames stay within the delivery time and 40 more exceed it.
            play.Do("press E", "570");
            Assert.True(domain.IsWaitingForDish(table));
            var ui = play.Do("40", "ui");
            Assert.True(domain.IsWaitingForVisitor(table));
            // A visitor who leaves unserved pays nothing: the balance stays at 100.
            Assert.Contains("balance-amount \"100\"", ui);
        }

        [Fact]
        public void Domain_StepsThroughTheCycle_AndRefusesOutOfTurn()
        {
            using var play = new Play();
            var domain = play.Host.Scene.Container.Resolve<OrderStationDomain>();
            // A fresh Station under the table's id, separate from the scene's, so only the calls
            // below change its state.
            var station = new Station(Id("ST_OrderTable_1"));
            var salad = Id("C_Salad");
            Assert.True(domain.IsInactive(station));

            domain.StartWaitingForVisitor(station);
            Assert.True(domain.IsWaitingForVisitor(station));
            Assert.Equal(salad, domain.SelectRandomDish(station));
            Assert.True(domain.IsWaitingForPlayer(station));
            // Delivering before the order is accepted is refused.
            Assert.False(domain.DeliverDish(station, salad));

            domain.AcceptOrder(station);
            Assert.True(domain.IsWaitingForDish(station));
            // A wrong dish is refused, and the station keeps waiting for the right one.
            Assert.False(domain.DeliverDish(station, Id("C_Stew")));
            Assert.True(domain.IsWaitingForDish(station));
            Assert.True(domain.DeliverDish(station, salad));
            Assert.True(domain.IsEating(station));
            Assert.False(domain.IsCleaning(station));

            // FinishEating and FinishCleaning move the state directly, without the wall clock that
            // Elapse stands in for.
            domain.FinishEating(station);
            Assert.True(domain.IsCleaning(station));
            Assert.False(domain.IsEating(station));
            domain.FinishCleaning(station);
            Assert.True(domain.IsWaitingForVisitor(station));

            // Deactivate brings a station that is waiting for a visitor back to inactive.
            domain.Deactivate(station);
            Assert.True(domain.IsInactive(station));
        }
    }
}
