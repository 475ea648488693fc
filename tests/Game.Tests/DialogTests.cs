/*
 * Exercises the dialogs with Lilith, both through the host's input as a player would and by direct
 * calls on IDialogService and IQuestService. The two services are linked: finishing a dialog
 * activates its quest, and her next dialog stays locked until that quest completes. Once it
 * completes, the next dialog plays and starts the next quest. Id and Quest come from QuestTests
 * through the static using.
 */
using Game.Dialogs.Application;
using Game.Dialogs.Domain;
using Game.Quests.Application;
using Game.Quests.Domain;
using Xunit;
using static Game.Tests.QuestTests;

namespace Game.Tests
{
    public sealed class DialogTests
    {
        [Fact]
        public void TalkingToLilith_PlaysHerDialogAndStartsItsQuest()
        {
            using var play = new Play();
            // Ten frames to settle, then 3 × 45 × 2 = 270 degrees of yaw to face Lilith.
            play.Do("10", "axis \"Mouse X\" 3 45");

            var ui = play.Do("press E", "5", "ui");
            Assert.Contains("dialog-speaker \"Lilith\"", ui);
            Assert.Contains("dialog-text \"Welcome, new keeper of the tavern.\"", ui);
            Assert.Contains("dialog-text \"The hall looks bare.\"", play.Do("tap dialog-next", "ui"));
            Assert.Contains("dialog-text \"Bring a table and place it inside.\"", play.Do("press Space", "ui"));
            // Return on the last line closes the dialog, whereas Space and the dialog-next tap
            // only advanced it.
            Assert.DoesNotContain("[DialogView]", play.Do("press Return", "ui"));

            var dialogs = play.Host.Scene.Container.Resolve<IDialogRepository>();
            Assert.Equal(DialogStatus.Completed, dialogs.GetDialog(Id("D_Lilith_1")).Status);
            Assert.Equal(QuestStatus.Active, Quest(play, "Q_Furnish").Status);

            // Her next dialog waits for that quest: she refuses, and Escape ends the refusal.
            Assert.Contains("dialog-text \"Place the table first, then come back.\"", play.Do("press E", "5", "ui"));
            Assert.DoesNotContain("[DialogView]", play.Do("press Escape", "ui"));
            // The refusal did not start her second dialog.
            Assert.Equal(DialogStatus.NotStarted, dialogs.GetDialog(Id("D_Lilith_2")).Status);
        }

        [Fact]
        public void NextDialog_WaitsForTheQuestOfTheLastCompletedOne()
        {
            using var play = new Play();
            var container = play.Host.Scene.Container;
            var dialogs = container.Resolve<IDialogService>();
            var quests = container.Resolve<IQuestService>();
            var lilith = Id("NPC_Lilith");

            Assert.True(dialogs.StartNextDialogForSpeaker(lilith));
            // Ending her first dialog without stepping through its lines still activates
            // Q_Furnish, and the progress below can then complete it.
            dialogs.EndDialog();
            quests.AddObjectiveProgress(Id("Q_Furnish"), Id("OBJ_Furnish_Place"), 1);
            Assert.Equal(QuestStatus.Completed, Quest(play, "Q_Furnish").Status);

            Assert.True(dialogs.StartNextDialogForSpeaker(lilith));
            Assert.Equal(Id("D_Lilith_2"), dialogs.ActiveDialog.DialogId);
            dialogs.EndDialog();
            Assert.Equal(QuestStatus.Active, Quest(play, "Q_Hunt").Status);

            Assert.True(dialogs.StartNextDialogForSpeaker(lilith));
            // With Q_Hunt active but not done she still talks, but only with a waiting line, and
            // the start call returns true for it.
            Assert.Equal("The warrior still roams the village.", dialogs.ActiveDialog.GetCurrentLine().Text);
            dialogs.EndDialog();

            quests.AddObjectiveProgress(Id("Q_Hunt"), Id("OBJ_Hunt_Kill"), 1);
            // Once the hunt is done and no dialog is left, the call returns false and opens
            // nothing.
            Assert.False(dialogs.StartNextDialogForSpeaker(lilith));
            Assert.False(dialogs.HasActiveDialog);
        }
    }
}
