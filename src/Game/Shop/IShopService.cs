/*
 * Trades between a player and the shop's own wallet. Buying names a currency and an amount, while
 * selling names only an inventory slot.
 */
using System.Collections.Generic;
using Db.Currencies;
using Game.Core.Uids;
using Game.Currency;
using Game.Wallets;

namespace Game.Shop
{
    public interface IShopService
    {
        IWallet GetShopWallet();
        bool BuyCurrency(Uid playerUid, Uid currencyId, int amount);
        bool SellCurrency(Uid playerUid, int inventorySlotIndex);
        IReadOnlyList<CurrencyVo> GetCurrenciesByType(ECurrencyType type);
    }
}
