/*
 * Drives a scripted play session through the vacuum pickup and the meat processing station and
 * checks the results in the scene, the UI dump, the player inventory and the currency wallet. Each
 * test opens its own Play and disposes it at the end. The tests send Play.Do input steps, and a
 * "ui" step puts the UI text in the returned string, which they then search for labels. Most tests
 * start by equipping the vacuum and facing the meat chunk, and later steps rely on where that
 * leaves the player.
 */
using System.Linq;
using Core.IdMapping;
using Db.MeatRecycling;
using Game.Currency;
using Game.Inventory.Abstractions;
using Game.Stations;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

namespace Game.Tests
{
    public sealed class VacuumTests
    {
        /// <summary>
        /// Resolved once for the class and used to fill the container directly in the
        /// full-container test.
        /// </summary>
        private static readonly Core.Uids.Uid Briquette = UidMappingService.GetOrCreateUid("C_MeatBriquette");

        /// <summary>
        /// Picks the vacuum up (240 degrees), then faces the meat chunk (330) from 1.7 m back.
        /// </summary>
        private static string EquipAndFaceTheChunk(Play play)
        {
            // Only this call's result is returned, so the caller sees the UI just after pickup and
            // before the walk back.
            var ui = play.Do("axis \"Mouse X\" 3 40", "press E", "60", "ui");
            play.Do("axis \"Mouse X\" 3 15", "axis Vertical -1 20");
            return ui;
        }

        private static int ContainerCount(Play play)
        {
            // Reads the player inventory through the scene's container. First throws if no
            // non-empty cell holds the vacuum, so the vacuum must already be picked up.
            var inventory = play.Host.Scene.Container.Resolve<IInventoryRepository>().Get(UidMappingService.GetOrCreateUid("INV_Player"));
            var cell = inventory.Cells.First(c => !c.IsEmpty && c.Currency.Uid == UidMappingService.GetOrCreateUid("C_Vacuum"));
            return cell.GetContainerFillTotal();
        }

        [Fact]
        public void SuckingUpTheChunk_PutsItInTheContainer()
        {
            // Looked up before any input so the same object can be checked after it is
            // deactivated.
            using var play = new Play();
            var chunk = GameObject.Find("G_MeatChunk");

            Assert.Contains("vacuum-capacity-label \"0 / 5\"", EquipAndFaceTheChunk(play));
            // Forty steps of holding is not enough: the chunk stays active and its SuckCanvas
            // child is still hidden.
            play.Do("hold Mouse0 40");
            Assert.True(chunk.activeSelf);
            Assert.False(chunk.transform.Find("SuckCanvas").gameObject.activeSelf);

            // Another 70 steps, 110 in total, finish the suck: the chunk is deactivated and the
            // label and the cell both read 1.
            var ui = play.Do("hold Mouse0 70", "ui");

            Assert.False(chunk.activeSelf);
            Assert.Contains("vacuum-capacity-label \"1 / 5\"", ui);
            Assert.Equal(1, ContainerCount(play));
        }

        [Fact]
        public void FullContainer_StopsTheVacuum()
        {
            using var play = new Play();
            EquipAndFaceTheChunk(play);
            // Five briquettes fill the container to the 5 shown on the label, so holding the
            // trigger must leave the chunk in the scene.
            play.Host.Scene.Container.Resolve<ICurrencyService>().AddPlayer(new CurrencyAmount(Briquette, 5));

            play.Do("hold Mouse0 80");

            Assert.True(GameObject.Find("G_MeatChunk").activeSelf);
            Assert.Equal(5, ContainerCount(play));
        }

        [Fact]
        public void SuckingUpAVillager_CatchesIt()
        {
            using var play = new Play();
            var villager = GameObject.Find("NPC_Villager");
            // Out of the tavern at 48 degrees, round the entrance, then behind the villager as it
            // walks off to its second waypoint; look down at it and follow.
            play.Do("axis \"Mouse X\" 3 40", "press E", "60", "axis \"Mouse X\" 3 28", "axis Vertical 1 260",
                "axis \"Mouse X\" -3 3", "axis \"Mouse Y\" -2.5 5", "70", "axis Vertical 1 130");

            // The trailing step comes after "ui", so the villager checks run on a later state than
            // the label check.
            var ui = play.Do("hold Mouse0 70", "ui", "120");

            Assert.Contains("vacuum-capacity-label \"1 / 5\"", ui);
            Assert.False(villager.activeSelf);
            // The caught villager is deactivated and its NavMeshAgent is turned off as well.
            Assert.False(villager.GetComponent<NavMeshAgent>().enabled);
        }

        [Fact]
        public void MeatStation_TurnsTheContainerIntoBriquettesToRecycle()
        {
            using var play = new Play();
            var station = play.Host.Scene.Container.Resolve<StationFacade>().Resolve(UidMappingService.GetOrCreateUid("ST_MeatProcessing"));
            EquipAndFaceTheChunk(play);
            // Sucks up the chunk, then walks and turns toward the station.
            play.Do("hold Mouse0 70", "axis Vertical 1 20", "axis \"Mouse X\" 3 20");

            // The first E puts the vacuum on the station: its state reports HasVacuum, the
            // container bar goes away and the station lists one item.
            var ui = play.Do("press E", "30", "ui");
            Assert.True(station.State.HasVacuum);
            Assert.DoesNotContain("vacuum-container-bar", ui);
            Assert.Contains("item-count \"1\"", ui);

            Assert.Contains("briquette-count-label \"БРИКЕТ 0/3\"", play.Do("press E", "30", "ui"));
            // Dragging the briquette in shows a weight of 100.
            Assert.Contains("единица веса брикета: 100", play.Do("drag inventory-item#10 briquette-drop-zone", "ui"));

            // Meat weighs 30 and bone 20: three meats leave 10, too little for a fourth or a bone.
            ui = play.Do("tap increase-button", "tap increase-button", "tap increase-button", "tap increase-button",
                "tap increase-button#1", "tap decrease-button", "tap increase-button", "ui");
            // The meat row is capped at 3, because 3 × 30 leaves 10 of the 100. The bone row stays
            // at 0, because 10 is below its weight of 20.
            Assert.Contains("quantity-label \"кол-во: 3\"", ui);
            Assert.Contains("quantity-label \"кол-во: 0\"", ui);
            Assert.Contains("единица веса брикета: 10", ui);

            // Taking moves the three meats into the player's wallet, so the wallet check expects 3
            // and not the briquette.
            Assert.Contains("item-count \"3\"", play.Do("tap take-button", "ui"));
            Assert.Equal(3, play.Host.Scene.Container.Resolve<ICurrencyService>()
                .GetOrCreateWallet(UidMappingService.GetOrCreateUid("CH_Player")).Get(UidMappingService.GetOrCreateUid("C_Meat")));

            Assert.Contains("БРИКЕТ 0/3", play.Do("tap dispose-button", "ui"));

            // Escape closes the station UI. Turning back and pressing E takes the vacuum off the
            // stand empty, which clears HasVacuum.
            Assert.Contains("vacuum-capacity-label \"0 / 5\"", play.Do("press Escape", "10", "axis \"Mouse X\" 3 25", "press E", "60", "ui"));
            Assert.False(station.State.HasVacuum);
        }

        [Fact]
        public void MeatStation_EmptiesTheVacuum_SoTheNextOneInItsCellStartsEmpty()
        {
            using var play = new Play();
            EquipAndFaceTheChunk(play);
            play.Do("hold Mouse0 70", "axis Vertical 1 20", "axis \"Mouse X\" 3 20", "press E", "30", "press E", "30",
                "drag inventory-item#10 briquette-drop-zone");

            // The briquette has left the vacuum's cell for the station; the stand's vacuum lands there.
            var ui = play.Do("press Escape", "10", "axis \"Mouse X\" 3 25", "press E", "60", "ui");

            Assert.Contains("vacuum-capacity-label \"0 / 5\"", ui);
            Assert.Equal(0, ContainerCount(play));
        }

        [Fact]
        public void MeatRecycling_WeightRules()
        {
            using var play = new Play();
            var container = play.Host.Scene.Container;
            var domain = container.Resolve<MeatRecyclingDomain>();
            var stationId = UidMappingService.GetOrCreateUid("ST_MeatProcessing");
            var station = container.Resolve<StationFacade>().Resolve(stationId);
            var inventory = UidMappingService.GetOrCreateUid("INV_Player");
            // The test relies on the first ingredient being the meat and the second the bone.
            var ingredients = domain.GetAvailableIngredients(1);
            HumanIngredientVo meat = ingredients[0], bone = ingredients[1];
            var briquette = UidMappingService.GetOrCreateUid("C_MeatBriquette");
            // Three briquettes: one per AddBriquette call that should succeed, so the fourth call
            // finds none left.
            container.Resolve<ICurrencyInventoryService>().AddCurrency(inventory, new CurrencyAmount(briquette, 3));

            domain.AddBriquette(stationId, inventory, 0);
            // 100 / 30 rounds down to 3, so asking for 4 fails and 3 succeeds, leaving 100 − 90 =
            // 10.
            Assert.Equal(3, domain.CalculateExtractableAmount(station, meat));
            Assert.False(domain.ExtractResource(stationId, meat, 4));
            Assert.True(domain.ExtractResource(stationId, meat, 3));
            Assert.Equal(10, domain.GetBriquetteWeight(station, 0));

            // A new briquette throws an active one under 31 away first.
            domain.AddBriquette(stationId, inventory, 0);
            domain.AddBriquette(stationId, inventory, 0);
            Assert.Equal(2, domain.GetBriquetteCount(station));
            // With no briquette left in the inventory nothing is added.
            Assert.False(domain.AddBriquette(stationId, inventory, 0));
            Assert.Equal(2, domain.GetBriquetteCount(station));

            // Emptying the active one disposes it; the other becomes active.
            Assert.True(domain.ExtractResource(stationId, bone, 5));
            Assert.Equal(1, domain.GetBriquetteCount(station));
            Assert.Equal(100, domain.GetBriquetteWeight(station, 0));
        }
    }
}
