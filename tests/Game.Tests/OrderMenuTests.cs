/*
 * Tests the order menu and the IOrderMenuService behind it; the menu opens with O or at the menu
 * station. Toggles in the window add and remove dishes. The chosen set is saved and read back
 * after a restart, an empty set included.
 */
using Core.IdMapping;
using Game.Services.TavernOrderMenu;
using Xunit;

namespace Game.Tests
{
    /// <summary>
    /// The order menu: what visitors may order (Salad, the first dish, price 8; Stew, price 15).
    /// </summary>
    public sealed class OrderMenuTests
    {
        private static IOrderMenuService Menu(Play play) => play.Host.Scene.Container.Resolve<IOrderMenuService>();

        [Fact]
        public void Menu_OpensFromOAndTheMenuStation_WithEveryDishAndTheFirstOn()
        {
            using var play = new Play();

            // Removing \r lets the multi-line expectations match on any line ending; Salad's
            // toggle starts on and Stew's starts off.
            var ui = play.Do("10", "press O", "5", "ui").Replace("\r", "");
            Assert.Contains("dish-name \"Salad\"\n        dish-price \"8\"\n        dish-money-icon\n        dish-toggle [x]", ui);
            Assert.Contains("dish-name \"Stew\"\n        dish-price \"15\"\n        dish-money-icon\n        dish-toggle [ ]", ui);

            Assert.DoesNotContain("[OrderMenuView]", play.Do("press Escape", "5", "ui"));
            // 3 × 30 × 2 = 180 degrees faces the menu station, where E opens the same view.
            Assert.Contains("[OrderMenuView]", play.Do("axis \"Mouse X\" 3 30", "press E", "5", "ui"));
        }

        [Fact]
        public void Toggles_AddAndRemoveDishes_AndTheChoiceIsSaved()
        {
            var play = new Play();
            var salad = UidMappingService.GetOrCreateUid("C_Salad");
            var stew = UidMappingService.GetOrCreateUid("C_Stew");

            // Toggle 1 turns Stew on and toggle 0 turns Salad off, leaving only Stew.
            play.Do("10", "press O", "5", "tap dish-toggle#1", "tap dish-toggle#0");
            Assert.Equal(new[] { stew }, Menu(play).GetAvailableDishes());

            // play is reassigned to the restarted instance, which the using disposes at the end of
            // the block; Restart disposes the previous host.
            using (play = play.Restart())
            {
                Assert.Equal(new[] { stew }, Menu(play).GetAvailableDishes());
                Assert.Contains("dish-toggle [ ]", play.Do("10", "press O", "5", "ui"));

                // Adding twice keeps one; with every dish removed the first is not put back.
                Menu(play).AddDish(salad);
                Menu(play).AddDish(salad);
                // Salad is appended after Stew, and only once despite the two adds.
                Assert.Equal(new[] { stew, salad }, Menu(play).GetAvailableDishes());
                Menu(play).RemoveDish(stew);
                Menu(play).RemoveDish(salad);
            }

            using (play = play.Restart())
            {
                // The empty choice survives the restart, with no default dish filled back in.
                Assert.Empty(Menu(play).GetAvailableDishes());
            }
        }
    }
}
