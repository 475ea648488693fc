/*
 * Opens each window through its key, station or button and checks one row of the UI dump. Each
 * step's first commands close the window from the step before, so the calls only pass in this
 * order. Any message other than a plain Log during the run fails the test at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    public sealed class ViewTests
    {
        /// <summary>
        /// Six degrees a frame at value 3, over five frames.
        /// </summary>
        private const string Turn30 = "axis \"Mouse X\" 3 5";

        [Fact]
        public void EveryWindow_OpensThroughItsKeyOrStationAndShowsItsRows()
        {
            var problems = new List<string>();
            // Unlike the tavern test, warnings count as problems here too.
            Action<LogType, string> listen = (type, message) =>
            {
                if (type != LogType.Log)
                {
                    problems.Add(message);
                }
            };
            Debug.Logged += listen;
            // The finally removes the listener even when an assertion inside fails.
            try
            {
                using var play = new Play();
                Shows(play, "tracker-quest-name \"Welcome to the tavern\"", "10");
                Shows(play, "dish-name \"Stew\"", "press E");
                Shows(play, "ingredient-name \"Tomato\"", "tap dish-button");
                Shows(play, "item-name \"Tomato\"", "tap close-button", Turn30, "press E");
                Shows(play, "inventory-items-container", "tap shop-close-button", "press I");
                // Exactly 35 rows named inventory-item; Count matches whole trimmed lines, so
                // inventory-items-container is not counted.
                Assert.Equal(35, Count(play.Do("ui"), "inventory-item"));
                Shows(play, "quest-name \"First service\"", "press I", "press J");
                Shows(play, "dish-name \"Salad\"", "press J", "press O");
                Shows(play, "quit-confirm-yes", "press O", "press Escape");
                // The vacuum (240 degrees) is installed by the first E at the meat station (90), the second opens it.
                Shows(play, "briquette-count-label", "press Escape", "axis \"Mouse X\" 3 35", "press E", "20", "axis \"Mouse X\" 3 35", "press E", "10", "press E");
                // Closing the vacuum's window and turning 30 more degrees brings the player to the
                // dialog that E opens.
                Shows(play, "dialog-text \"Welcome, new keeper of the tavern.\"", "tap close-button", "axis \"Mouse X\" 3 30", "press E");
            }
            finally
            {
                Debug.Logged -= listen;
            }

            Assert.Empty(problems);
        }

        private static void Shows(Play play, string row, params string[] commands)
        {
            // Ten extra frames and a UI dump follow the commands, so the dump shows the window
            // once it has opened.
            Assert.Contains(row, play.Do(commands.Append("10").Append("ui").ToArray()));
        }

        private static int Count(string text, string name)
        {
            // Each line is trimmed of its indentation and compared whole, so longer names that
            // contain the name do not count.
            return text.Split('\n').Count(line => line.Trim() == name);
        }
    }
}
