/*
 * Checks resident NPCs, the rat spawner with its object pool, and the slow buff in a live scene.
 * Residents are found by GameObject name. Their NavMeshAgent settings are compared with their
 * data, and their movement is read from the "where" text that Play.Do returns and from logged
 * messages. Rat spawn points are the SpawnPoints typed Cockroach, ordered by name so that index 0
 * and index 1 are the same points in every run.
 */
using System;
using System.Linq;
using Game.Buffs;
using Game.Buffs.Impls;
using Game.Buffs.Interfaces;
using Game.Characters.Resident;
using Game.Core.Interfaces;
using Game.Spawn;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Game.Tests
{
    public sealed class ResidentTests
    {
        /// <summary>
        /// GameObject.Find returns null for a missing or inactive object, so a wrong name ends in a
        /// NullReferenceException.
        /// </summary>
        private static NavMeshAgent Agent(string name) => GameObject.Find(name).GetComponent<NavMeshAgent>();

        /// <summary>
        /// Sorting by name fixes which point is points[0], which the spawn test expects to fill
        /// first.
        /// </summary>
        private static SpawnPoint[] RatPoints() => UnityEngine.Object.FindObjectsByType<SpawnPoint>(FindObjectsSortMode.None)
            .Where(point => point.PointType == ESpawnPointType.Cockroach).OrderBy(point => point.name).ToArray();

        [Fact]
        public void Start_RegistersEachResidentWithTheSpeedsOfItsData()
        {
            using var play = new Play();
            var registry = play.Host.Scene.Container.Resolve<ResidentsRegistry>();

            foreach (var name in new[] { "NPC_Villager", "NPC_Prince", "NPC_Warrior" })
            {
                var view = GameObject.Find(name).GetComponent<NpcView>();
                var data = view.Data;
                // The registry is keyed by the GameObject and must return the very same data
                // object that the view holds.
                Assert.Same(data, registry.GetResidentById(view.gameObject).GetSettings());
                var agent = view.NavMeshAgent;
                // Tuples compare all four agent settings with the data in one assert.
                Assert.Equal((data.speed, data.acceleration, data.angularSpeed, data.stopDistance),
                    (agent.speed, agent.acceleration, agent.angularSpeed, agent.stoppingDistance));
            }
        }

        [Fact]
        public void Villager_PatrolsThenFleesFromThePlayerIntoTheShelter()
        {
            using var play = new Play();
            // Picks the one line of the "where" dump that starts with the villager's name; Single
            // throws if that line is missing or repeated.
            string Villager(string where) => where.Split('\n').Single(line => line.StartsWith("NPC_Villager"));
            var start = Villager(play.Do("where"));

            // Out of the tavern and up to the villager's patrol, 42 degrees right.
            play.Do("axis Vertical 1 100", "axis \"Mouse X\" 3 7", "axis Vertical 1 200");
            // The villager must have moved from its start while the player walked up.
            Assert.NotEqual(start, Villager(play.Do("where")));
            var where = play.Do("420", "where");

            // It ends at (25, 0, 40) with its agent switched off, which is what "in the shelter"
            // means in this test.
            Assert.Contains("NPC_Villager at (25, 0, 40)", where);
            Assert.False(Agent("NPC_Villager").enabled);
        }

        [Fact]
        public void Prince_FleesIntoTheShelterLikeTheVillager()
        {
            using var play = new Play();

            // Up to the prince's patrol, 42 degrees left; the shelter is across the tavern, 40 m away.
            play.Do("axis Vertical 1 100", "axis \"Mouse X\" -3 7", "axis Vertical 1 200");
            var where = play.Do("900", "where");

            // The same end point and the same disabled agent as the villager, reached after a
            // longer wait for the 40 m walk.
            Assert.Contains("NPC_Prince at (25, 0, 40)", where);
            Assert.False(Agent("NPC_Prince").enabled);
        }

        [Fact]
        public void Warrior_ChasesThePlayerInSightAndAttacks()
        {
            using var play = new Play();
            var hits = 0;
            // Counts only log lines that are exactly "TakeDamage 4".
            Action<LogType, string> onLog = (_, message) => hits += message == "TakeDamage 4" ? 1 : 0;
            Debug.Logged += onLog;
            try
            {
                // Out, round the entrance and on to 4 m short of the warrior's patrol.
                play.Do("axis Vertical 1 100", "axis \"Mouse X\" 3 7", "axis Vertical 1 60", "axis \"Mouse X\" -3 7", "axis Vertical 1 250", "300");
            }
            finally
            {
                // Removed in finally so that a failing Do cannot leave the handler on the static
                // Logged event.
                Debug.Logged -= onLog;
            }

            var warrior = GameObject.Find("NPC_Warrior").transform.position;
            // The warrior must end within 2 m of the player and must have hit between 2 and 6
            // times.
            Assert.InRange(Vector3.Distance(warrior, play.Host.Scene.Player.transform.position), 0f, 2f);
            Assert.InRange(hits, 2, 6);
        }

        [Fact]
        public void Spawning_FillsTheRatPointsAtItsIntervalAndTakesBackCapturedAndExpiredRats()
        {
            using var play = new Play();
            var pool = play.Host.Scene.Container.Resolve<ISpawnService>().GetPool("RatsPool");
            var points = RatPoints();
            // The vacuum (240 degrees), then round to the rats behind, 30 degrees down.
            play.Do("axis \"Mouse X\" 3 40", "press E", "60", "axis \"Mouse X\" -3 10", "axis \"Mouse Y\" -3 5");
            // No rat is out yet after the first 60 steps.
            Assert.Equal(0, pool.ActiveCount);

            play.Do("60");
            // The first rat takes points[0] and leaves points[1] empty.
            Assert.Equal((1, true, false), (pool.ActiveCount, points[0].IsOccupied, points[1].IsOccupied));

            // 1 s of suction, the flight and 1 s held at the muzzle: the rat goes back and its point is free.
            var ui = play.Do("hold Mouse0 150", "ui");
            // The capacity label counts the one caught rat out of 5.
            Assert.Contains("vacuum-capacity-label \"1 / 5\"", ui);
            Assert.Equal((0, false), (pool.ActiveCount, points[0].IsOccupied));

            // One every 3 s up to 2: at 6 s and 9 s.
            play.Do("240");
            // Both points are filled again after the next 240 steps.
            Assert.Equal((2, true, true), (pool.ActiveCount, points[0].IsOccupied, points[1].IsOccupied));

            // The rat of 6 s lives 5 s.
            play.Do("120");
            // One rat is gone, so one rat is left, on points[0], and points[1] is free again.
            Assert.Equal((1, true, false), (pool.ActiveCount, points[0].IsOccupied, points[1].IsOccupied));
        }

        [Fact]
        public void ObjectPool_GivesItsPrewarmedObjectsAndTakesBackOnlyItsOwn()
        {
            using var play = new Play();
            var pool = play.Host.Scene.Container.Resolve<ISpawnService>().GetPool("RatsPool");
            // The pool starts prewarmed with 2 inactive objects and none handed out.
            Assert.Equal((2, 0), (pool.AvailableCount, pool.ActiveCount));

            // Get activates the object and places it at the given position.
            var first = pool.Get(new Vector3(1f, 0f, 1f), Quaternion.identity);
            pool.Get(Vector3.zero, Quaternion.identity);

            Assert.True(first.activeSelf);
            Assert.Equal(new Vector3(1f, 0f, 1f), first.transform.position);
            // With both objects out, a third Get returns null instead of creating another.
            Assert.Null(pool.Get(Vector3.zero, Quaternion.identity));

            pool.Return(first);
            // A repeated return of the same object and a return of a foreign object are ignored,
            // so the counts end at 1 and 1.
            pool.Return(first);
            pool.Return(GameObject.Find("NPC_Villager"));

            Assert.Equal((1, 1), (pool.AvailableCount, pool.ActiveCount));
            Assert.False(first.activeSelf);
            // The returned object is handed out again by the next Get.
            Assert.Same(first, pool.Get(Vector3.zero, Quaternion.identity));
        }

        [Fact]
        public void SlowBuff_SlowsTheResidentWhileActive_AndBaseSpeedIsCappedAtItsRunSpeed()
        {
            using var play = new Play();
            var villager = play.Host.Scene.Container.ResolveAll<IBuffable>().Single(resident => resident.Go.name == "NPC_Villager");
            var buffs = play.Host.Scene.Container.Resolve<BuffSystem>();
            var agent = Agent("NPC_Villager");

            // A base speed of 10 is capped at the villager's run speed of 4.
            villager.SetBaseSpeed(10f);
            Assert.Equal(4f, agent.speed);

            // A slow of 0.5 gives 4 × 0.5 = 2, checked after 60 steps.
            buffs.ApplyBuff(villager, new SlowSpeedBuff(0.5f));
            play.Do("60");
            Assert.Equal(2f, agent.speed);

            // With the slow still on, a new base of 3, below the cap, gives 3 × 0.5 = 1.5 at once,
            // without a step.
            villager.SetBaseSpeed(3f);
            Assert.Equal(1.5f, agent.speed);

            // Removing the debuff restores the full base of 3.
            buffs.RemoveDebuff(villager, BuffType.SlowSpeed);
            Assert.Equal(3f, agent.speed);
        }
    }
}
