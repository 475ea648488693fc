/*
 * Runs scripted play sessions through Play and checks the quest flow. Play.Do takes a sequence of
 * input and wait commands and returns text, such as the UI dump that a "ui" step produces, and the
 * asserts search that text. The tests cover the tracker and the on-screen marker in a new game,
 * objective counting from SignalBus signals, the status rules that IQuestService enforces, the
 * journal window, and quest state after Restart. The helpers map custom ids to Uids and read
 * quests from the scene container, so a test holds the same Quest object that the service changes.
 */
using System.Linq;
using Core.IdMapping;
using Game.Core.Uids;
using Game.Placeables.Signals;
using Game.Quests.Application;
using Game.Quests.Domain;
using Game.Stations.Signals;
using UnityEngine;
using UnityEngine.UIElements;
using Xunit;
using Zenject;

namespace Game.Tests
{
    public sealed class QuestTests
    {
        /// <summary>
        /// From the start view (0 degrees), turns to Lilith (270) and talks her first dialog through.
        /// </summary>
        internal static string TalkToLilith(Play play)
        {
            // The result is the text of the final "ui" step, so callers can assert on the tracker
            // right after the dialog ends. Each Mouse X step at value 3 turns 6 degrees here: 45
            // steps take the view from 0 to 270.
            return play.Do("axis \"Mouse X\" 3 45", "press E", "5", "press Space", "press Space", "press Space", "5", "ui");
        }

        /// <summary>
        /// A fresh custom id gets a new Uid, as SaveTests checks, so a misspelt id yields an
        /// unknown quest rather than an exception.
        /// </summary>
        internal static Uid Id(string customId) => UidMappingService.GetOrCreateUid(customId);

        /// <summary>
        /// Resolves the service on each call and returns the live Quest, so a test can hold it and
        /// still see later status and progress changes.
        /// </summary>
        internal static Quest Quest(Play play, string customId) => play.Host.Scene.Container.Resolve<IQuestService>().GetQuest(Id(customId));

        [Fact]
        public void NewGame_TracksTheFirstQuestAndMarksItsTarget()
        {
            using var play = new Play();

            var ui = play.Do("10", "ui");
            Assert.Contains("tracker-quest-name \"Welcome to the tavern\"", ui);
            // The tracker dump puts an objective's text and its counter on consecutive entries at
            // this indentation. Carriage returns are stripped so the match works with either line
            // ending.
            Assert.Contains("- \"Talk to Lilith\"\n            - \"0/1\"", ui.Replace("\r", ""));
            // Lilith (270 degrees) is off screen, then 30 degrees right of the view, then ahead; the
            // view looks a little down, as her middle stands at the bottom edge of a level view.
            Assert.Null(play.Host.Find("quest-marker"));
            // Forty steps of 6 degrees reach 240, which leaves Lilith 30 degrees to the right. The
            // left offset of the marker's parent is the screen x that the test compares.
            play.Do("axis \"Mouse Y\" -1 2", "axis \"Mouse X\" 3 40");
            var right = play.Host.Find("quest-marker").parent.style.left.value.value;
            // Five more steps reach 270, where Lilith is straight ahead.
            play.Do("axis \"Mouse X\" 3 5");
            var ahead = play.Host.Find("quest-marker").parent.style.left.value.value;
            Assert.InRange(ahead, Screen.width / 2f - 13f, Screen.width / 2f - 11f);
            // Straight ahead, the offset must lie 11 to 13 pixels left of the screen centre. At 30
            // degrees off, it had to be more than 100 pixels further right.
            Assert.True(right > ahead + 100f);
        }

        [Fact]
        public void FirstQuest_CountsItsObjectivesThenPaysAndStartsTheNext()
        {
            using var play = new Play();
            // Waits the same 10 steps after which the new-game test finds the tracker showing.
            play.Do("10");

            Assert.Contains("- \"☑\"\n            - \"Talk to Lilith\"\n            - \"1/1\"", TalkToLilith(play).Replace("\r", ""));
            // Turning back 60 degrees, from 270 to 210, faces the tomato, and E picks it up.
            Assert.Contains("\"Pick up a tomato\"\n            - \"1/1\"", play.Do("axis \"Mouse X\" -3 10", "press E", "30", "ui").Replace("\r", ""));
            // Another 180 degrees left, from 210 to 30, faces the shop, the same heading that
            // FaceTheShop in ShopTests reaches from 0. Interacting there finishes the last
            // objective.
            var ui = play.Do("axis \"Mouse X\" -3 30", "press E", "5", "ui");

            Assert.Equal(QuestStatus.Completed, Quest(play, "Q_Welcome").Status);
            // The starting 100 plus the 50 reward that the journal shows for this quest gives 150.
            Assert.Contains("balance-amount \"150\"", ui);
            Assert.Contains("tracker-quest-name \"First service\"", ui);
            Assert.DoesNotContain("Welcome to the tavern", ui);
        }

        [Fact]
        public void Trackers_CountTheirSignalsTowardsActiveQuestsOnly()
        {
            using var play = new Play();
            var signals = play.Host.Scene.Container.Resolve<SignalBus>();
            var kitchen = Quest(play, "Q_Kitchen");
            var furnish = Quest(play, "Q_Furnish");

            // Fired while both quests are still Available, so neither signal may count.
            signals.Fire(new DishCookedSignal(Id("DISH_Salad"), 1, Id("ST_Cooking")));
            signals.Fire(new PlaceablePlacedSignal(Id("C_Table"), "table-1", Vector3.zero, 0f));
            Assert.Equal(0, kitchen.Objectives[0].CurrentProgress);
            Assert.Equal(0, furnish.Objectives[0].CurrentProgress);

            // Activates both quests through the service, without any dialog or chain step.
            play.Host.Scene.Container.Resolve<IQuestService>().ActivateQuest(kitchen.QuestId);
            play.Host.Scene.Container.Resolve<IQuestService>().ActivateQuest(furnish.QuestId);
            signals.Fire(new DishCookedSignal(Id("DISH_Salad"), 1, Id("ST_Cooking")));
            signals.Fire(new OrderDishDeliveredSignal(Id("C_Salad"), Id("ST_OrderTable_1")));
            signals.Fire(new PlaceablePlacedSignal(Id("C_Table"), "table-1", Vector3.zero, 0f));

            // Cooking and serving each count once, but the third objective stays at 0, so Kitchen
            // remains InProgress. A single table placement is enough to complete Furnish.
            Assert.Equal(new long[] { 1, 1, 0 }, kitchen.Objectives.Select(o => o.CurrentProgress));
            Assert.Equal(QuestStatus.InProgress, kitchen.Status);
            Assert.Equal(QuestStatus.Completed, furnish.Status);
            Assert.Contains("- \"Serve a salad\"\n            - \"1/1\"", play.Do("ui").Replace("\r", ""));
        }

        [Fact]
        public void QuestRules_GuardStatusChangesAndTheChain()
        {
            using var play = new Play();
            var quests = play.Host.Scene.Container.Resolve<IQuestService>();
            var kitchen = Quest(play, "Q_Kitchen");
            var furnish = Quest(play, "Q_Furnish");

            // An Available quest takes no progress and cannot complete.
            Assert.False(quests.AddObjectiveProgress(kitchen.QuestId, kitchen.Objectives[0].ObjectiveId, 1));
            // Complete on the domain object is refused too while the quest is only Available.
            kitchen.Complete();
            Assert.Equal(QuestStatus.Available, kitchen.Status);

            Assert.True(quests.ActivateQuest(kitchen.QuestId));
            // A second activation of an InProgress quest returns false.
            Assert.False(quests.ActivateQuest(kitchen.QuestId));
            // CompleteQuest is refused while the quest's objectives still stand at zero.
            Assert.False(quests.CompleteQuest(kitchen.QuestId));
            quests.AddObjectiveProgress(kitchen.QuestId, kitchen.Objectives[0].ObjectiveId, 1);
            Assert.Equal(QuestStatus.InProgress, kitchen.Status);

            // Finishing the remaining objectives completes the quest through progress alone,
            // without a CompleteQuest call.
            foreach (var objective in kitchen.Objectives.Skip(1))
            {
                quests.AddObjectiveProgress(kitchen.QuestId, objective.ObjectiveId, 1);
            }

            // Completed once, paid once; the next quest has a giver, so it waits.
            Assert.Equal(QuestStatus.Completed, kitchen.Status);
            // The starting 100 plus Kitchen's reward makes 200, so that reward is 100.
            Assert.Contains("balance-amount \"200\"", play.Do("ui"));
            // A manual CompleteQuest after completion must not pay again.
            quests.CompleteQuest(kitchen.QuestId);
            Assert.Contains("balance-amount \"200\"", play.Do("ui"));
            Assert.False(quests.ActivateQuest(kitchen.QuestId));
            Assert.Equal(QuestStatus.Available, furnish.Status);
        }

        [Fact]
        public void Journal_ShowsTabsAndTheChosenQuestsDetails()
        {
            using var play = new Play();
            play.Do("10");

            // J opens the journal on the Available tab, which lists quests that have not started.
            var ui = play.Do("press J", "ui");
            Assert.Contains("tab-available \"Available\"", ui);
            Assert.Contains("quest-name \"Trouble in the village\"", ui);

            // The Active tab holds only the Welcome quest; tapping its list item fills the detail
            // panel.
            ui = play.Do("tap tab-active", "tap quest-list-item", "ui");
            Assert.DoesNotContain("Trouble in the village", ui);
            Assert.Contains("quest-title \"Welcome to the tavern\"", ui);
            Assert.Contains("quest-description \"Talk to Lilith, pick up a tomato and visit the shop.\"", ui);
            Assert.Contains("objective-description \"Visit the shop\"", ui);
            Assert.Contains("objective-progress-text \"0/1\"", ui);
            Assert.Contains("reward-amount \"x50\"", ui);

            ui = play.Do("tap tab-available", "tap quest-list-item#1", "ui");
            Assert.Contains("quest-title \"Furnish the hall\"", ui);

            // A second J closes the journal. Opening it again and pressing Escape also leaves it
            // closed.
            Assert.DoesNotContain("[QuestJournalView]", play.Do("press J", "ui"));
            Assert.DoesNotContain("[QuestJournalView]", play.Do("press J", "press Escape", "ui"));
        }

        [Fact]
        public void Progress_SurvivesARestart()
        {
            var play = new Play();
            // Faces the tomato at 210 and picks it up, then turns to Lilith at 270 and advances
            // her dialog by one Space. The dialog is left in the middle.
            play.Do("10", "axis \"Mouse X\" 3 35", "press E", "30", "axis \"Mouse X\" 3 10", "press E", "5", "press Space");
            Assert.Contains("dialog-text \"The hall looks bare.\"", play.Do("ui"));

            // The first Play is not in a using block; only the instance that Restart returns is
            // disposed here.
            using var again = play.Restart();
            var ui = again.Do("10", "ui").Replace("\r", "");
            // The unfinished dialog has given no talk progress, but the tomato pickup was saved.
            Assert.Contains("- \"Talk to Lilith\"\n            - \"0/1\"", ui);
            Assert.Contains("- \"Pick up a tomato\"\n            - \"1/1\"", ui);
            Assert.Equal(QuestStatus.InProgress, Quest(again, "Q_Welcome").Status);
            // The dialog goes on from the line it was left at.
            Assert.Contains("dialog-text \"The hall looks bare.\"", again.Do("axis \"Mouse X\" 3 45", "press E", "5", "ui"));
        }
    }
}
