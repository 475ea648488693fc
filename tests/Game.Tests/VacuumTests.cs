using System;
using System.Linq;
using Game.Weapons.Core;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public sealed class VacuumTests
    {
        private readonly ITestOutputHelper _out;
        public VacuumTests(ITestOutputHelper o) { _out = o; }

        [Fact]
        public void Probe()
        {
            using var play = new Play();
            var v = GameObject.Find("NPC_Villager");
            var p = GameObject.Find("Player");
            int f = 0;
            void Log(string s) { var d = p.transform.position - v.transform.position; _out.WriteLine($"{s} f{f} player {p.transform.position} villager {v.transform.position} fwd {v.transform.forward} dist {d.magnitude:0.0} ang {Vector3.Angle(v.transform.forward, d):0} active {v.activeSelf}"); }
            play.Do("axis \"Mouse X\" 3 40", "press E", "60", "axis \"Mouse X\" 3 28"); f += 40 + 2 + 60 + 29;
            Log("equipped");
            play.Do("axis Vertical 1 260", "axis \"Mouse X\" -3 3", "axis \"Mouse Y\" -2.5 5"); f += 261+4+6; Log("P");
            _out.WriteLine(play.Do("where"));
            play.Do("70", "axis Vertical 1 130"); Log("behind");
            _out.WriteLine(play.Do("hold Mouse0 30")); Log("hold30");
            _out.WriteLine(play.Do("hold Mouse0 70")); Log("hold70");
            for (int i = 0; i < 10; i++) { play.Do("20"); f += 20; Log("after"); }
            var ag = GameObject.Find("NPC_Villager")?.GetComponent<UnityEngine.AI.NavMeshAgent>(); _out.WriteLine($"agent enabled {v.GetComponent<UnityEngine.AI.NavMeshAgent>().enabled} layer {v.layer} parent {v.transform.parent}");
            _out.WriteLine(play.Do("ui"));
        }
    }
}
