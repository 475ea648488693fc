/*
 * Tests the first-person controller through axis, hold and press input: walking and turning,
 * sprinting with its stamina and cooldown, and jumping and crouching. It also checks that an open
 * window blocks movement, and it tests the quit prompt. Yaw and pitch change by value × frames × 2
 * degrees. The player starts at (0, -200, 0) facing yaw 0.
 */
using System.Collections.Generic;
using Core.FPC;
using Game.Characters.Interfaces;
using UniRx;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public sealed class PlayerTests
    {
        [Fact]
        public void WalkAndLook_MoveTurnPitchAndSetTheState()
        {
            using var play = new Play();
            var states = new List<CharacterState>();
            // Records every state the player goes through, so the exact sequence of standing,
            // walking and stopping can be asserted.
            play.Host.Scene.Container.Resolve<IPlayer>().CurrentState.Subscribe(states.Add);

            // 60 frames of forward input are one second; the next 30 frames let the player stop.
            play.Do("axis Vertical 1 60", "30");
            var player = play.Host.Scene.Player.transform;
            // About 4.5 m in that second, which is the walk speed also checked in the sprint rules
            // test.
            Assert.InRange(player.position.z, 4f, 5f);
            Assert.Equal(new[] { CharacterState.Idle, CharacterState.Walking, CharacterState.Idle }, states);

            // 3 × 5 × 2 = 30 degrees of yaw.
            Assert.Contains("rotation (-0, 30, 0) pitch -0", play.Do("axis \"Mouse X\" 3 5", "where"));
            // −10 × 60 × 2 is far past the limit, so the pitch clamps at 80 looking down.
            Assert.Contains("pitch 80", play.Do("axis \"Mouse Y\" -10 60", "where"));
            // Looking up clamps likewise, and the pitch reads 280, that is 80 degrees up.
            Assert.Contains("pitch 280", play.Do("axis \"Mouse Y\" 10 60", "where"));
        }

        [Fact]
        public void Sprint_IsFasterAndTheStaminaBarDrainsCoolsDownAndRefills()
        {
            using var play = new Play();

            var ui = play.Do("hold LeftShift W 60", "ui");
            Assert.True(play.Host.Scene.Player.transform.position.z > 6f);
            // 80.33 of 100 means 4.0167 s are left of a 5 s sprint, 59 frames' worth of drain.
            Assert.Contains("stamina-bar 80.33/100", ui);

            ui = play.Do("hold LeftShift W 245", "ui");
            Assert.Contains("stamina-bar 0/100", ui);
            Assert.Contains("cooldown-overlay", ui);
            // The cooldown has 0.4 s still to run.
            Assert.Contains("cooldown-label \"0.4s\"", ui);

            ui = play.Do("60", "ui");
            Assert.DoesNotContain("cooldown", ui);
            // Of the 60 frames, the first 0.4 s end the cooldown and the last 0.6 s refill; 0.6 of
            // 5 s is 12 of 100.
            Assert.Contains("stamina-bar 12/100", ui);
        }

        [Fact]
        public void SprintRules_NoDrainStandingCooldownWalksThenRefills()
        {
            using var play = new Play();
            var fpc = play.Host.Scene.Player.GetComponent<FirstPersonController>().DataHelper;

            play.Do("hold LeftShift 60");
            // Shift while standing neither sprints nor drains the full 5 s.
            Assert.Equal(5f, fpc.SprintData.sprintRemaining);
            Assert.False(fpc.IsSprinting);

            play.Do("hold LeftShift W 300");
            Assert.True(fpc.IsSprintCooldown);
            Assert.False(fpc.IsSprinting);
            // During the cooldown, shift with W only walks.
            play.Do("hold LeftShift W 10");
            // Walk speed, less one frame of slowing after the keys are up.
            Assert.InRange(fpc.LocalPlanarVelocity.magnitude, 4.4f, 4.5f);
            Assert.Equal(0f, fpc.SprintData.sprintRemaining);

            play.Do("60");
            Assert.False(fpc.IsSprintCooldown);
            // Refilling has begun once the cooldown is over.
            Assert.InRange(fpc.SprintData.sprintRemaining, 0.5f, 1f);
        }

        [Fact]
        public void JumpAndCrouch_LiftLandLowerAndRestore()
        {
            using var play = new Play();
            var player = play.Host.Scene.Player;
            var controller = player.GetComponent<CharacterController>();

            play.Do("press Space", "5");
            Assert.True(player.transform.position.y > -199.5f);
            play.Do("90");
            // The player lands back at the starting height of -200 and is grounded.
            Assert.Equal(-200f, player.transform.position.y, 2);
            Assert.True(controller.isGrounded);

            play.Do("press LeftControl");
            // Crouching halves the height to 1 and drops the center to 0.5; the second press
            // restores 2 and 1.
            Assert.Equal(1f, controller.height);
            Assert.Equal(0.5f, controller.center.y);
            play.Do("press LeftControl");
            Assert.Equal(2f, controller.height);
            Assert.Equal(1f, controller.center.y);
        }

        [Fact]
        public void OpenWindow_BlocksMovementAndHidesTheCrosshair()
        {
            using var play = new Play();
            Assert.Contains("[CrosshairView]", play.Do("ui"));
            // The version label shows Application.version.
            Assert.Contains($"version-label \"{Application.version}\"", play.Do("ui"));

            var ui = play.Do("press I", "axis Vertical 1 30", "axis \"Mouse X\" 3 5", "ui");
            Assert.Contains("inventory-window", ui);
            Assert.DoesNotContain("[CrosshairView]", ui);
            // The walk and turn input given while the window was open left the player at its
            // start.
            Assert.Equal(new Vector3(0f, -200f, 0f), play.Host.Scene.Player.transform.position);
            Assert.Equal(0f, play.Host.Scene.Player.transform.eulerAngles.y);

            Assert.Contains("[CrosshairView]", play.Do("press I", "ui"));
        }

        [Fact]
        public void QuitPrompt_EscapeShowsAndHidesNoHidesYesQuits()
        {
            using var play = new Play();

            Assert.Contains("quit-confirm-yes", play.Do("press Escape", "ui"));
            Assert.DoesNotContain("quit-confirm", play.Do("press Escape", "ui"));
            // Escape toggles the prompt, and No hides it without quitting.
            Assert.DoesNotContain("quit-confirm", play.Do("press Escape", "tap quit-confirm-no", "ui"));
            Assert.False(play.Host.Quit);

            play.Do("press Escape", "tap quit-confirm-yes");
            // Only Yes sets the host's Quit flag.
            Assert.True(play.Host.Quit);
        }
    }
}
