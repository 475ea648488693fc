/*
 * Tests melee combat with the sword picked up in the scene. Each click swings, a second click
 * inside the cooldown is ignored, and every hit takes 10 hit points. A destroyed barrel stays gone
 * after a restart. Killing the warrior counts for the hunt quest, which then shows among the
 * completed quests.
 */
using Core.IdMapping;
using Game.Quests.Application;
using Game.Weapons.Capabilities;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public sealed class MeleeTests
    {
        /// <summary>
        /// Picks the sword up (300 degrees) and faces the barrel (102 degrees).
        /// </summary>
        private static DestructibleCapability EquipAndFaceTheBarrel(Play play)
        {
            // The 60 frames after E let the pick-up finish; 3 × 27 × 2 = 162 more degrees then
            // take the yaw from 300 to 462, that is 102.
            play.Do("axis \"Mouse X\" 3 50", "press E", "60", "axis \"Mouse X\" 3 27");
            return GameObject.Find("Barrel").GetComponent<DestructibleCapability>();
        }

        private static void Swing(Play play, int times)
        {
            for (var i = 0; i < times; i++)
            {
                // The 20 frames after each click carry the next swing past the cooldown.
                play.Do("click", "20");
            }
        }

        [Fact]
        public void HittingTheBarrel_BreaksItForGood()
        {
            // Not a using declaration: Restart disposes this host, and again disposes the new one.
            var play = new Play();
            var barrel = EquipAndFaceTheBarrel(play);

            // Ten hits of 10 take the barrel from 100 to 0.
            Swing(play, 10);

            Assert.False(barrel.gameObject.activeSelf);
            using var again = play.Restart();
            Assert.Null(GameObject.Find("Barrel"));
        }

        [Fact]
        public void SecondClickInsideTheCooldown_DoesNothing()
        {
            using var play = new Play();
            var barrel = EquipAndFaceTheBarrel(play);

            // Two clicks in the same step make one hit: 100 − 10 = 90.
            play.Do("click", "click", "20");
            Assert.Equal(90, barrel.currentHp);

            play.Do("click", "20");
            // Once the cooldown has passed, the next click hits again: 90 − 10 = 80.
            Assert.Equal(80, barrel.currentHp);
        }

        [Fact]
        public void KillingTheWarrior_CountsForTheHunt()
        {
            using var play = new Play();
            play.Host.Scene.Container.Resolve<IQuestService>().ActivateQuest(UidMappingService.GetOrCreateUid("Q_Hunt"));
            var warrior = GameObject.Find("NPC_Warrior");
            // Out of the tavern at 48 degrees, round the entrance, then north until the warrior
            // sees the player and comes to fight.
            play.Do("axis \"Mouse X\" 3 50", "press E", "60", "axis \"Mouse X\" 3 18", "axis Vertical 1 180",
                "axis \"Mouse X\" -3 8", "axis Vertical 1 272", "200");

            // Ten hits of 10 are enough to bring the warrior down.
            Swing(play, 10);

            Assert.False(warrior.activeSelf);
            var ui = play.Do("ui", "press J", "10", "tap tab-completed", "ui");
            Assert.Contains("balance-amount \"300\"", ui);
            Assert.Contains("quest-name \"Trouble in the village\"", ui);
        }
    }
}
