/*
 * Tests the look-and-press interaction. Facing an interactable shows a hint and turning away
 * clears it, while E runs its handler, which raises InteractCompletedSignal. Pick-ups add one to
 * the wallet and take an inventory cell each. Turns are given as mouse axis input at value ×
 * frames × 2 degrees.
 */
using System.Collections.Generic;
using Game.Characters.Interfaces;
using Game.Interactables.Signals;
using Game.PlayerHeldItem;
using Game.Wallets;
using UnityEngine;
using Xunit;
using Zenject;
using static Game.Tests.InventoryTests;

namespace Game.Tests
{
    public sealed class InteractionTests
    {
        [Fact]
        public void Facing_ShowsTheHint_TurningAwayClearsIt_AndERunsTheHandler()
        {
            using var play = new Play();
            var done = new List<InteractCompletedSignal>();
            Get<SignalBus>(play).Subscribe<InteractCompletedSignal>(s => done.Add(s));

            // 3 × 5 × 2 = 30 degrees right brings ST_Shop into the crosshair.
            var facing = play.Do("10", "axis \"Mouse X\" 3 5", "ui", "where");
            Assert.Contains("interact-hint-text \"Press E to open ST_Shop\"", facing);
            Assert.Contains("looking at ST_Shop (ST_Shop)", facing);
            // Looking 60 degrees down loses the shop, and the hint with it.
            Assert.DoesNotContain("interact-hint", play.Do("axis \"Mouse Y\" -3 10", "ui"));

            // Looking back up restores the target; the 10 frames after E let the handler finish
            // and the player return to Idle.
            play.Do("axis \"Mouse Y\" 3 10", "press E", "10");
            Assert.Equal(Id("ST_Shop"), Assert.Single(done).TargetUid);
            Assert.Equal(CharacterState.Idle, Get<IPlayer>(play).CurrentState.Value);
        }

        [Fact]
        public void PickingUpItems_AddsOneToTheWallet_FillsACellEach_AndSelectsAResource()
        {
            using var play = new Play();
            var wallet = Get<IWalletService>(play).GetOrCreatePlayer();

            // 210 degrees faces the tomato; the 60 frames after E let the pick-up end, after which
            // nothing is in the crosshair.
            Assert.Contains("looking at nothing", play.Do("10", "axis \"Mouse X\" 3 35", "press E", "60", "where"));
            Assert.Null(GameObject.Find("C_Tomato"));
            Assert.Equal(1, wallet.Get(Id("C_Tomato")));
            Assert.False(Get<IPlayerHeldItemService>(play).HasHeldItem);

            // Another 150 degrees brings the yaw back to 0, and 30 degrees up finds the plate.
            play.Do("axis \"Mouse X\" 3 25", "axis \"Mouse Y\" 3 5", "press E", "60");
            Assert.Equal(1, wallet.Get(Id("C_Plate")));
            Assert.Equal("C_Tomato 1|C_Plate 1|-", Cells(play, 3));
            Assert.Equal(Id("C_Plate"), Get<IPlayerHeldItemService>(play).HeldItem?.Uid);
            Assert.True(GameObject.Find("Held_C_Plate").activeSelf);
        }
    }
}
