/*
 * Serializable currency record, plus lookups by Uid, in bulk, or through a Try variant that
 * reports absence.
 */
using System;
using Game.Core.Uids;
using Game.Currency;

namespace Db.Currencies
{
    [Serializable]
    public struct CurrencyVo
    {
        public Uid id;
        public string currencyName;
        public string displayName;
        /// <summary>
        /// Upper limit for one stack of this currency.
        /// </summary>
        public int maxStackSize;
        public string description;
        public ECurrencyRarity rarity;
        public ECurrencyType type;
        public int price;
        /// <summary>
        /// Whether the shop may list this currency.
        /// </summary>
        public bool availableInShop;
    }

    public interface ICurrenciesBase
    {
        CurrencyVo GetCurrency(Uid id);
        CurrencyVo[] GetAllCurrency();
        /// <summary>
        /// Try pattern: the bool reports whether a record was found and written to currencyVo.
        /// </summary>
        bool TryGetCurrency(Uid id, out CurrencyVo currencyVo);
    }
}
