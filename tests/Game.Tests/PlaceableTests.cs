/*
 * Tests placing the table from the held item. A preview follows the crosshair, placement is
 * allowed only inside the zone and off blockers, and scroll turns the preview. E places the table
 * and counts the furnishing objective. Holding X takes a placed table back unless the tavern is
 * open, and placements persist over a restart. Outcomes are read from the UI labels held in the
 * two constants and from the Table(Clone) object.
 */
using System.Linq;
using Core.IdMapping;
using Game.Placeables;
using Game.Quests.Application;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public sealed class PlaceableTests
    {
        private const string CanPlace = "Нажми E чтобы установить";
        private const string CannotPlace = "Нельзя установить здесь";

        /// <summary>
        /// Walks up to the C_Table pick-up, takes it, holds it (slot 1) and looks down 30 degrees:
        /// the ground in the crosshair is then 2.8 m ahead, inside the zone.
        /// </summary>
        private static void TakeTable(Play play)
        {
            play.Do("axis Vertical 1 24", "press E", "60", "press Alpha1", "2", "axis \"Mouse Y\" -3 5");
        }

        /// <summary>
        /// Instantiated tables are named Table(Clone); SingleOrDefault gives null when none is
        /// placed and throws if there are two.
        /// </summary>
        private static GameObject Placed() =>
            Object.FindObjectsByType<PlaceableView>(FindObjectsSortMode.None).Select(view => view.gameObject).SingleOrDefault(go => go.name == "Table(Clone)");

        [Fact]
        public void Place_PutsTheHeldTableInTheZoneAndCountsTheObjective()
        {
            using var play = new Play();
            var quests = play.Host.Scene.Container.Resolve<IQuestService>();
            var furnish = UidMappingService.GetOrCreateUid("Q_Furnish");
            Assert.True(quests.ActivateQuest(furnish));
            TakeTable(play);

            Assert.Contains(CanPlace, play.Do("ui"));
            var preview = GameObject.Find("Preview_TablePreview");
            Assert.True(preview.activeInHierarchy);
            play.Do("scroll 1", "scroll 1");
            // Each scroll step turns the preview 1 degree, so two steps give 2.
            Assert.Equal(2f, preview.transform.eulerAngles.y, 2);

            var ui = play.Do("press E", "5", "ui");

            // The only table was used up, so its item count is gone from the hotbar.
            Assert.DoesNotContain("item-count", ui);
            var table = Placed();
            Assert.Equal(2f, table.transform.eulerAngles.y, 2);
            Assert.InRange(table.transform.position.z, 4.5f, 5.5f);
            // The placement counts once toward Q_Furnish's single objective.
            Assert.Equal(1, quests.GetQuest(furnish).Objectives.Single().CurrentProgress);
        }

        [Fact]
        public void Place_IsRefusedOutsideTheZoneAndOnABlocker()
        {
            using var play = new Play();
            TakeTable(play);

            // 18 degrees down: the ground in the crosshair is 4.9 m ahead, the footprint past the zone's edge.
            Assert.Contains(CannotPlace, play.Do("axis \"Mouse Y\" 3 2", "ui"));
            // E on a refused spot places nothing.
            play.Do("press E", "5");
            Assert.Null(Placed());

            // 78 degrees down: the footprint takes in the player's own feet.
            Assert.Contains(CannotPlace, play.Do("axis \"Mouse Y\" -3 10", "ui"));
            // The table stays in the hotbar with its count of 1.
            Assert.Contains("item-count \"1\"", play.Do("press E", "5", "ui"));
            Assert.Null(Placed());
        }

        [Fact]
        public void PickUp_HoldingXTakesThePlacedTableBackUnlessTheTavernIsOpen()
        {
            using var play = new Play();
            TakeTable(play);
            play.Do("press E", "5");

            // SetKey keeps X down across frames rather than pressing it once, so the pick-up hold
            // can build up.
            Input.SetKey(KeyCode.X, true);
            // After 90 frames the hold is still in progress; the next 100 complete it.
            Assert.Contains("interact-hint-progress", play.Do("90", "ui"));
            play.Do("100");
            Input.SetKey(KeyCode.X, false);

            Assert.Null(Placed());
            // The table is back in the hotbar as a single item.
            Assert.Contains("item-count \"1\"", play.Do("2", "ui"));

            // Placed again, then back to the ring to open the tavern (tavern_main, 150 degrees), and back.
            play.Do("press Alpha1", "2", "press E", "5", "axis Vertical -1 24", "axis \"Mouse X\" 3 25", "press E", "30",
                "axis \"Mouse X\" -3 25", "axis Vertical 1 24");
            // With the tavern open the hold is refused, and the table stays where it stood.
            Assert.Contains("Нельзя забрать пока таверна открыта", play.Do("hold X 200", "ui"));
            Assert.NotNull(Placed());
        }

        [Fact]
        public void Restart_RestoresThePlacedTableWhereItStood()
        {
            // Not a using declaration: Restart disposes this host, and again disposes the new one.
            var play = new Play();
            TakeTable(play);
            // One scroll step turns the table 1 degree, which is checked after the restart.
            play.Do("scroll 1", "press E", "5");
            var position = Placed().transform.position;

            using var again = play.Restart();

            var table = Placed();
            Assert.Equal(position, table.transform.position);
            Assert.Equal(1f, table.transform.eulerAngles.y, 2);
        }
    }
}
