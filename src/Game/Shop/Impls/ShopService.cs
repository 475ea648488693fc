/*
 * Runs shop trades against the player wallet. BuyCurrency charges the database price times the
 * amount in money, then credits the bought currency. SellCurrency reads a stack from a player
 * inventory slot and takes it out of the wallet, or clears the slot if that fails, then credits
 * the stack's price in money. Both reject currencies that are missing from the currency database
 * or not marked available in the shop.
 */
using System.Collections.Generic;
using System.Linq;
using Game.Core.Uids;
using Game.Currency;
using Db.Currencies;
using Game.Inventory;
using Game.Wallets;

namespace Game.Shop.Impls
{
    public sealed class ShopService : IShopService
    {
        private const string SHOP_WALLET_ID = "SHOP_WALLET";
        private const string MONEY_CURRENCY_ID = "C_Money";
        private const string PLAYER_INVENTORY_ID = "INV_Player";

        private readonly IWalletService _walletService;
        private readonly IInventoryService _inventoryService;
        private readonly ICurrenciesBase _currenciesBase;

        /// <summary>
        /// Both Uids are resolved once from fixed string keys in the constructor and reused by
        /// every trade.
        /// </summary>
        private Uid _shopWalletUid;
        private Uid _moneyCurrencyUid;

        public ShopService(
            IWalletService walletService,
            IInventoryService inventoryService,
            ICurrenciesBase currenciesBase)
        {
            _walletService = walletService;
            _inventoryService = inventoryService;
            _currenciesBase = currenciesBase;

            _shopWalletUid = global::Core.IdMapping.UidMappingService.GetOrCreateUid(SHOP_WALLET_ID);
            _moneyCurrencyUid = global::Core.IdMapping.UidMappingService.GetOrCreateUid(MONEY_CURRENCY_ID);
        }

        public IWallet GetShopWallet()
        {
            return _walletService.GetOrCreate(_shopWalletUid);
        }

        public bool BuyCurrency(Uid playerUid, Uid currencyId, int amount)
        {
            if (!_currenciesBase.TryGetCurrency(currencyId, out var dbCurrency))
            {
                return false;
            }

            if (!dbCurrency.availableInShop)
            {
                return false;
            }

            // For example, a price of 15 and an amount of 4 give a total of 60 money.
            int totalPrice = dbCurrency.price * amount;
            
            var playerWallet = _walletService.GetOrCreatePlayer();
            var moneyAmount = new CurrencyAmount(_moneyCurrencyUid, totalPrice);
            
            // Has is checked before Sub, so an unaffordable purchase returns false without
            // touching the wallet.
            if (!playerWallet.Has(moneyAmount))
            {
                return false;
            }

            if (!playerWallet.Sub(moneyAmount))
            {
                return false;
            }

            var currencyAmount = new CurrencyAmount(currencyId, amount);
            // The returned value reflects only this credit, because the money has already been
            // subtracted by this point.
            return playerWallet.Add(currencyAmount);
        }

        public bool SellCurrency(Uid playerUid, int inventorySlotIndex)
        {
            var actualInventoryUid = GetPlayerInventoryUid(playerUid);
            
            if (!_inventoryService.TryGetInventory(actualInventoryUid, out var inventory))
            {
                return false;
            }

            var cell = inventory.GetCellOrNull(inventorySlotIndex);
            if (cell == null || cell.IsEmpty)
            {
                return false;
            }

            var currencyAmount = cell.Currency;

            if (!_currenciesBase.TryGetCurrency(currencyAmount.Uid, out var dbCurrency))
            {
                return false;
            }

            if (!dbCurrency.availableInShop)
            {
                return false;
            }

            // Money itself cannot be sold for money.
            if (dbCurrency.type == Game.Currency.ECurrencyType.Money)
            {
                return false;
            }

            // The whole stack in the slot is sold; for example, a stack of 5 at price 12 yields 60
            // money.
            long totalPrice = dbCurrency.price * currencyAmount.Value;

            var playerWallet = _walletService.GetOrCreatePlayer();
            var currencyToRemove = currencyAmount;
            
            // If the wallet cannot cover the stack, the inventory slot is removed instead. The
            // sale ends without payment only when both of these fail.
            if (!playerWallet.Sub(currencyToRemove))
            {
                if (!_inventoryService.RemoveItem(actualInventoryUid, inventorySlotIndex))
                {
                    return false;
                }
            }
            
            var moneyAmount = new CurrencyAmount(_moneyCurrencyUid, totalPrice);
            return playerWallet.Add(moneyAmount);
        }

        public IReadOnlyList<CurrencyVo> GetCurrenciesByType(Game.Currency.ECurrencyType type)
        {
            // Money is left out even when its type is requested, so asking for Money yields an
            // empty list.
            return _currenciesBase.GetAllCurrency()
                .Where(c => c.type == type && c.availableInShop && c.type != Game.Currency.ECurrencyType.Money)
                .ToList();
        }
        
        /// <summary>
        /// Uses the given Uid when an inventory exists under it; otherwise it uses the fixed player
        /// inventory key.
        /// </summary>
        private Uid GetPlayerInventoryUid(Uid playerUid)
        {
            if (_inventoryService.TryGetInventory(playerUid, out _))
            {
                return playerUid;
            }

            return global::Core.IdMapping.UidMappingService.GetOrCreateUid(PLAYER_INVENTORY_ID);
        }
    }
}
