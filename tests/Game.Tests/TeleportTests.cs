using System.Collections.Generic;
using Db.Quests;
using Game.Quests.Application;
using Game.Quests.Domain;
using UnityEngine;
using Xunit;
using static Game.Tests.QuestTests;

namespace Game.Tests
{
    public sealed class TeleportTests
    {
        private static readonly Vector3 Inside = new(0f, -200f, 0f);

        [Fact]
        public void TeleportStation_ReachesEachOfItsTargets()
        {
            using var play = new Play();
            var reached = new HashSet<Vector3>();
            play.Do("axis \"Mouse X\" 3 20");
            for (var i = 0; i < 30 && reached.Count < 2; i++)
            {
                MoveTo(play, Inside);
                Assert.Contains("looking at ST_Teleport", play.Do("1", "where"));
                play.Do("press E", "30");
                reached.Add(Position(play));
            }

            Assert.Equal(new HashSet<Vector3> { new(3f, -200f, 3f), new(-20f, 0f, 30f) }, reached);

            // A target without a point is no candidate: the pick is among the points found.
            GameObject.Find("TeleportTavernaHall").SetActive(false);
            MoveTo(play, Inside);
            play.Do("press E", "30");
            Assert.Equal(new Vector3(-20f, 0f, 30f), Position(play));
        }

        [Fact]
        public void QuestTeleport_MovesThePlayerAndSurvivesARestart()
        {
            var play = new Play();
            var quests = play.Host.Scene.Container.Resolve<IQuestService>();
            var welcome = Quest(play, "Q_Welcome");
            foreach (var objective in welcome.Objectives)
            {
                quests.AddObjectiveProgress(welcome.QuestId, objective.ObjectiveId, 1);
            }

            Assert.Equal(QuestStatus.Completed, welcome.Status);
            Assert.Equal(new Vector3(-3f, -200f, 3f), Position(play));

            play.Do("axis Vertical 1 30");
            using var again = play.Restart();
            again.Do("1");
            Assert.Equal(new Vector3(-3f, -200f, 3f), Position(again));
        }

        [Fact]
        public void TavernDoor_ExitLeadsToTheEntranceAndTheEntranceLeadsInside()
        {
            using var play = new Play();
            var container = play.Host.Scene.Container;
            Vector3? Marker() => container.Resolve<IQuestMarkerService>().GetMarkerTargetPosition(Quest(play, "Q_Welcome"), container.Resolve<IQuestsBase>());

            // Out through the side of the inside volume (z = 8): put down at the entrance (z = 11),
            // outside; Lilith, inside, is marked at the entrance, which the player faces.
            play.Do("axis Vertical 1 115");
            Assert.InRange(Position(play).z, 11f, 13f);
            Assert.Equal(0f, Position(play).y);
            Assert.Equal(new Vector3(0f, 1f, 14f), Marker());
            Assert.NotNull(play.Host.Find("quest-marker"));
            // Turned round, towards Lilith's side, the entrance is behind: no marker.
            play.Do("axis \"Mouse X\" 3 30");
            Assert.Null(play.Host.Find("quest-marker"));

            // On into the entrance trigger (z = 13.5): put down inside (z = 6), marked on Lilith.
            play.Do("axis \"Mouse X\" -3 30", "axis Vertical 1 30");
            Assert.InRange(Position(play).z, 6f, 8f);
            Assert.Equal(-200f, Position(play).y);
            Assert.Equal(GameObject.Find("NPC_Lilith").transform.position, Marker());
        }

        /// <summary>
        /// The player's position to the centimetre (adding 0 turns -0 into 0).
        /// </summary>
        private static Vector3 Position(Play play)
        {
            var p = play.Host.Scene.Player.transform.position;
            static float Cm(float v) => Mathf.Round(v * 100f) / 100f + 0f;
            return new Vector3(Cm(p.x), Cm(p.y), Cm(p.z));
        }

        private static void MoveTo(Play play, Vector3 position)
        {
            var controller = play.Host.Scene.Player.GetComponent<CharacterController>();
            controller.enabled = false;
            controller.transform.position = position;
            controller.enabled = true;
        }
    }
}
