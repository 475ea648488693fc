using System;
using System.Linq;
using Game.Weapons.Core;
using Game.Quests.Application;
using Core.IdMapping;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;

namespace Game.Tests
{
    public sealed class MeleeTests
    {
        private readonly ITestOutputHelper _out;
        public MeleeTests(ITestOutputHelper o) { _out = o; }

        [Fact]
        public void Probe()
        {
            using var play = new Play();
            var qs = play.Host.Scene.Container.Resolve<IQuestService>();
            _out.WriteLine($"activate {qs.ActivateQuest(UidMappingService.GetOrCreateUid("Q_Hunt"))}");
            var w = GameObject.Find("NPC_Warrior");
            var p = GameObject.Find("Player");
            var d = w.GetComponent<Game.Weapons.Capabilities.NpcMeleeTargetCapability>();
            void Log(string s) { var dd = p.transform.position - w.transform.position; _out.WriteLine($"{s} player {p.transform.position} w {w.transform.position} dist {dd.magnitude:0.0} hp {d.currentHp} active {w.activeSelf}"); }
            _out.WriteLine(play.Do("axis \"Mouse X\" 3 50", "press E", "60", "axis \"Mouse X\" 3 18", "where"));
            play.Do("axis Vertical 1 180"); Log("out");
            play.Do("axis \"Mouse X\" -3 8"); _out.WriteLine(play.Do("where"));
            for (int i = 0; i < 13; i++) { play.Do("axis Vertical 1 20"); Log("walk"); }
            for (int i = 0; i < 8; i++) { play.Do("20"); Log("wait"); }
            for (int i = 0; i < 14; i++) { play.Do("click", "20"); Log("hit"); }
            _out.WriteLine(play.Do("ui", "press J", "10", "ui"));
        }
    }
}
