/*
 * Tests the player inventory's cell rules, both through the window's drag input and through
 * IInventoryService and ICurrencyService directly. Currency added to the player fills cells with a
 * cap of 10 per stack. Cells renders the first cells as text, so each test can compare the whole
 * layout in one assert. Get, Id and Cells are internal so that other test classes can import them.
 */
using System.Linq;
using Core.IdMapping;
using FMODUnity;
using Game.Characters.Interfaces;
using Game.Core.Uids;
using Game.Currency;
using Game.Inventory;
using Game.PlayerHeldItem;
using Game.Weapons.Core;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public sealed class InventoryTests
    {
        internal static T Get<T>(Play play) => play.Host.Scene.Container.Resolve<T>();

        internal static Uid Id(string customId) => UidMappingService.GetOrCreateUid(customId);

        /// <summary>
        /// The player's first cells as "C_Plate 10|-|...".
        /// </summary>
        internal static string Cells(Play play, int count)
        {
            Get<IInventoryService>(play).TryGetInventory(Id("INV_Player"), out var inventory);
            return string.Join("|", inventory.Cells.Take(count).Select(c => c.IsEmpty ? "-" : $"{UidMappingService.GetCustomId(c.Currency.Uid)} {c.Currency.Value}"));
        }

        private static void Add(Play play, string currency, long value) => Get<ICurrencyService>(play).AddPlayer(new CurrencyAmount(currency, value));

        /// <summary>
        /// The inventory window's slot: the hotbar's ten slots come first in the host's search.
        /// </summary>
        private static string Slot(int index) => $"inventory-item#{10 + index}";

        [Fact]
        public void Window_ListsCells_DragMergesMovesSwapsAndDrops_AndClosesWithAClick()
        {
            using var play = new Play();
            Add(play, "C_Plate", 15);
            Add(play, "C_Sword", 1);
            Add(play, "C_Tomato", 1);

            // Fifteen plates appear as a full stack of 10 and a second stack of 5.
            var ui = play.Do("10", "press I", "ui");
            Assert.Contains("inventory-window", ui);
            Assert.Contains("item-count \"10\"", ui);
            Assert.Contains("item-count \"5\"", ui);

            // Dropping the 10-stack on the 5-stack gives 15, which exceeds the cap: the target
            // fills to 10 and 5 stay behind.
            play.Do($"drag {Slot(0)} {Slot(1)}");
            Assert.Equal("C_Plate 5|C_Plate 10|C_Sword 1|C_Tomato 1|-", Cells(play, 5));
            // Slot 1 moves to the empty slot 4, and the tomato and the 5-stack swap. The sword
            // dropped on the close button stays in cell 2, while the tomato dropped there leaves
            // the inventory.
            play.Do($"drag {Slot(1)} {Slot(4)}", $"drag {Slot(3)} {Slot(0)}", $"drag {Slot(2)} close-button", $"drag {Slot(0)} close-button");
            Assert.Equal("-|-|C_Sword 1|C_Plate 5|C_Plate 10", Cells(play, 5));

            Assert.DoesNotContain("inventory-window", play.Do("press Escape", "ui"));
            // Sounds already played are counted first, so Skip and Single check that exactly one
            // click sounded for the tap.
            var clicks = RuntimeManager.PlayedOneShots.Count;
            Assert.DoesNotContain("inventory-window", play.Do("press I", "tap close-button", "ui"));
            Assert.Equal("event:/UI/ButtonClick", RuntimeManager.PlayedOneShots.Skip(clicks).Single().Path);
        }

        [Fact]
        public void Manipulator_MergesUnderTheCapIntoOneCell_AndRefusesWrongTargets()
        {
            using var play = new Play();
            var inventory = Get<IInventoryService>(play);
            var id = Id("INV_Player");
            Add(play, "C_Plate", 13);
            Add(play, "C_Tomato", 1);
            // The layout becomes -|Plate 3|Tomato 1|Plate 10 before the refusals.
            inventory.MoveItem(id, 0, 3);

            // Each refused call leaves the layout untouched: a move onto an occupied cell, a move
            // from the empty cell 0, a merge of different currencies and a swap with the empty
            // cell 0.
            Assert.False(inventory.MoveItem(id, 1, 2));
            Assert.False(inventory.MoveItem(id, 0, 1));
            Assert.False(inventory.MergeItems(id, 2, 3));
            Assert.False(inventory.SwapItems(id, 0, 1));
            Assert.Equal("-|C_Plate 3|C_Tomato 1|C_Plate 10", Cells(play, 4));

            // Removing 8 of 13 plates leaves 5, which fits under the cap, so merging cell 1 into
            // cell 3 leaves one cell of 5.
            Get<ICurrencyService>(play).Sub(Get<IPlayer>(play).Uid, new CurrencyAmount("C_Plate", 8));
            Assert.True(inventory.MergeItems(id, 1, 3));
            Assert.Equal("-|-|C_Tomato 1|C_Plate 5", Cells(play, 4));
        }

        [Fact]
        public void Stacker_FillsTheContainerCell_ThenStacks_ThenEmptyCells_AndRemovesInTheSameOrder()
        {
            using var play = new Play();
            // The vacuum is a container, and its capacity of 5 takes briquettes before any stack
            // does.
            Add(play, "C_Vacuum", 1);
            Add(play, "C_MeatBriquette", 7);
            // 17 briquettes in all: 5 go into the vacuum, 10 into a new stack and 2 into the next
            // empty cell.
            Add(play, "C_MeatBriquette", 10);

            Get<IInventoryService>(play).TryGetInventory(Id("INV_Player"), out var inventory);
            Assert.Equal(5, inventory.Cells[0].GetContainerFillTotal());
            Assert.Equal("C_Vacuum 1|C_MeatBriquette 10|C_MeatBriquette 2|-", Cells(play, 4));

            // Removing 8 takes all 5 from the vacuum first, then 3 from the first stack, leaving
            // 10 − 3 = 7.
            Get<ICurrencyService>(play).Sub(Get<IPlayer>(play).Uid, new CurrencyAmount("C_MeatBriquette", 8));
            Assert.Equal(0, inventory.Cells[0].GetContainerFillTotal());
            Assert.Equal("C_Vacuum 1|C_MeatBriquette 7|C_MeatBriquette 2|-", Cells(play, 4));
        }

        [Fact]
        public void Hotbar_KeysEquipAndUnequipAWeapon_AndHoldAResource()
        {
            using var play = new Play();
            Add(play, "C_Sword", 1);
            Add(play, "C_Plate", 2);
            var weapons = Get<WeaponController>(play);

            // Alpha1 selects the sword's cell, which equips W_Sword; pressing it again unequips
            // it.
            play.Do("10", "press Alpha1");
            Assert.Equal(Id("W_Sword"), weapons.CurrentWeaponUid);
            play.Do("press Alpha1");
            Assert.False(weapons.HasWeapon);

            // Alpha2 selects the plate's cell: a frame marks it and the plate is held in hand.
            Assert.Contains("item-select-frame", play.Do("press Alpha2", "ui"));
            Assert.Equal(Id("C_Plate"), Get<IPlayerHeldItemService>(play).HeldItem?.Uid);
            Assert.True(GameObject.Find("Held_C_Plate").activeSelf);
        }

        [Fact]
        public void Balance_ShowsTheMoneyTotal_AndALinePerChange()
        {
            using var play = new Play();
            Add(play, "C_Money", 25);
            Get<ICurrencyService>(play).Sub(Get<IPlayer>(play).Uid, new CurrencyAmount("C_Money", 5));

            var ui = play.Do("10", "ui");
            // 120 is the balance before these two changes (100) plus 25, minus 5.
            Assert.Contains("balance-amount \"120\"", ui);
            // Newest change first, so the minus line for 5 precedes the plus line for 25; removing
            // \r keeps the match free of line-ending differences.
            Assert.Contains("transactions-list\n      - \"-\"\n      - \"5 монет\"\n      - \"+\"\n      - \"25 монет\"", ui.Replace("\r", ""));
        }
    }
}
