/*
 * Tests the shop through the window and through IShopService directly, checking prices against the
 * wallet and the player inventory. FaceTheShop turns 30 degrees from the start view to the shop.
 * Wallet and Count read the player's balances straight from the services.
 */
using System.Linq;
using Core.IdMapping;
using Game.Inventory;
using Game.Shop;
using Game.Wallets;
using Xunit;

namespace Game.Tests
{
    public sealed class ShopTests
    {
        private const string FaceTheShop = "axis \"Mouse X\" 3 5";

        [Fact]
        public void Shop_BuysSellsAndCloses()
        {
            using var play = new Play();
            Assert.DoesNotContain("[ShopView]", play.Do("ui"));

            var shop = play.Do(FaceTheShop, "press E", "ui");
            Assert.Contains("item-name \"Tomato\"", shop);
            Assert.Contains("item-name \"Meat\"", shop);
            Assert.Contains("money-amount \"100\"", shop);
            Assert.Contains("item-name \"Plate\"", play.Do("tap tab-resource", "ui"));
            Assert.Contains("item-name \"Sword\"", play.Do("tap tab-weapon", "ui"));

            // A tomato costs 3, so the money goes from 100 to 97, and the tomato appears in both
            // the wallet and the inventory.
            Assert.Contains("money-amount \"97\"", play.Do("tap tab-ingredient", "tap item-name", "ui"));
            Assert.Equal(1, Wallet(play).Get(Uid("C_Tomato")));
            Assert.Equal(1, Count(play, "C_Tomato"));

            var sell = play.Do("tap tab-sell", "ui");
            Assert.Contains("item-name \"Tomato\"", sell);
            // Selling it back returns the full 3 and empties the inventory of tomatoes.
            Assert.Contains("money-amount \"100\"", play.Do("tap item-name", "ui"));
            Assert.Equal(0, Count(play, "C_Tomato"));

            // Escape closes the window; after reopening it with E, the close button closes it as
            // well.
            Assert.DoesNotContain("[ShopView]", play.Do("press Escape", "ui"));
            play.Do("press E");
            Assert.DoesNotContain("[ShopView]", play.Do("tap shop-close-button", "ui"));
        }

        [Fact]
        public void Buy_WithTooLittleMoneyOrNotForSale_BuysNothing()
        {
            using var play = new Play();
            var shop = play.Host.Scene.Container.Resolve<IShopService>();
            var player = Uid("CH_Player");

            // Three swords cost 150 of the 100 money; the salad is not sold.
            Assert.False(shop.BuyCurrency(player, Uid("C_Sword"), 3));
            Assert.False(shop.BuyCurrency(player, Uid("C_Salad"), 1));
            Assert.Equal(100, Wallet(play).Get(Uid("C_Money")));
            Assert.Equal(0, Wallet(play).Get(Uid("C_Sword")));

            // In the window, the unaffordable third sword leaves the wallet alone.
            var ui = play.Do(FaceTheShop, "press E", "tap tab-weapon", "tap item-name", "tap item-name", "tap item-name", "ui");
            // Two swords at 50 each take the money from 100 to 0, and the third tap buys nothing.
            Assert.Contains("money-amount \"0\"", ui);
            Assert.Equal(2, Wallet(play).Get(Uid("C_Sword")));
        }

        private static Core.Uids.Uid Uid(string id) => UidMappingService.GetOrCreateUid(id);

        private static IWallet Wallet(Play play) => play.Host.Scene.Container.Resolve<IWalletService>().GetOrCreatePlayer();

        private static long Count(Play play, string currency)
        {
            play.Host.Scene.Container.Resolve<IInventoryService>().TryGetInventory(Uid("INV_Player"), out var inventory);
            // Sums the amounts of every non-empty cell that holds the currency, so stacks split
            // across cells count together; a missing inventory would throw.
            return inventory.Cells.Where(c => !c.IsEmpty && c.Currency.Uid == Uid(currency)).Sum(c => c.Currency.Value);
        }
    }
}
