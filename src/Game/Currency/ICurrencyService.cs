/*
 * Declares the currency operations callers use: crediting the player or any wallet owner by Uid,
 * debiting, querying balances, listing currencies by type or rarity, moving amounts between
 * wallets and converting between currency ids.
 */
using System;
using System.Collections.Generic;
using Game.Core.Uids;
using Game.Wallets;

namespace Game.Currency
{
    public interface ICurrencyService
    {
        bool AddPlayer(CurrencyAmount currencyAmount);

        bool AddPlayer(CurrencyAmount[] currencyAmount);

        /// <summary>
        /// This default implementation checks each id with the single-id Has and stops at the first
        /// false, so an empty array yields true.
        /// </summary>
        bool Has(Uid uid, string[] amounts)
        {
            foreach (ref var s in amounts.AsSpan())
                if (!Has(uid, s)) return false;
            return true;
        }

        bool Has(Uid uid, string currencyId);

        long Get(Uid uid, string currencyId);

        IReadOnlyList<long> GetAll(Uid uid);

        IReadOnlyList<ICurrency> GetCurrenciesByType(ECurrencyType type);

        IReadOnlyList<ICurrency> GetCurrenciesByRarity(ECurrencyRarity rarity);

        bool Add(Uid uid, CurrencyAmount currencyAmount);

        bool Add(Uid uid, CurrencyAmount[] currencies);

        bool Sub(Uid uid, CurrencyAmount currencyAmount);

        IWallet GetOrCreateWallet(Uid ownerId);

        bool Move(Uid fromWalletUid, Uid toWalletUid, CurrencyAmount currencyAmount);
        int ConvertCurrency(Uid walletUid, string fromCurrencyId, string toCurrencyId, long amount);
        float GetConversionRate(string fromCurrencyId, string toCurrencyId);
    }
}
