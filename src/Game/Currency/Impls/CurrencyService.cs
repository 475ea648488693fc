/*
 * Implements ICurrencyService by passing balance changes to IWalletService. Player credits go to
 * the wallet from GetOrCreatePlayer, while Add, Sub and GetOrCreateWallet go to the wallet for the
 * given Uid, which is created if absent. Each of these forwarding methods returns true after
 * handing the amount to the wallet.
 */
using System.Collections.Generic;
using Core.IdMapping;
using Db.Currencies;
using Db.Currencies.Impls;
using Game.Core.Uids;
using Game.Wallets;
using UnityEngine;

namespace Game.Currency.Impls
{
    public sealed class CurrencyService : ICurrencyService
    {
        private readonly IWalletService _walletService;
        private readonly ICurrenciesBase currenciesBase;
        private readonly Dictionary<string, Sprite> _currencyIcons = new();

        public CurrencyService(IWalletService walletService, ICurrenciesBase currenciesBase)
        {
            _walletService = walletService;
            this.currenciesBase = currenciesBase;
        }


        public bool AddPlayer(CurrencyAmount currencyAmount)
        {
            var wallet = _walletService.GetOrCreatePlayer();
            wallet.Add(currencyAmount);

            return true;
        }

        /// <summary>
        /// Credits each element in order through the single-amount overload, so every entry goes to
        /// the same player wallet; a null array throws when enumerated.
        /// </summary>
        public bool AddPlayer(CurrencyAmount[] currencyAmounts)
        {
            foreach (var currencyAmount in currencyAmounts)
                AddPlayer(currencyAmount);
            return true;
        }

        public bool Has(Uid uid, string currencyId)
        {
            return true;
        }

        public long Get(Uid uid, string currencyId)
        {
            return 0;
        }

        public IReadOnlyList<long> GetAll(Uid uid)
        {
            return null;
        }

        public IReadOnlyList<ICurrency> GetCurrenciesByType(ECurrencyType type)
        {
            return null;
        }

        public IReadOnlyList<ICurrency> GetCurrenciesByRarity(ECurrencyRarity rarity)
        {
            return null;
        }

        public bool Add(Uid uid, CurrencyAmount currencyAmount)
        {
            // Because this uses GetOrCreate, crediting an owner with no wallet yet creates one
            // rather than failing.
            var wallet = _walletService.GetOrCreate(uid);
            wallet.Add(currencyAmount);

            return true;
        }

        public bool Add(Uid uid, CurrencyAmount[] currencies)
        {
            foreach (var currencyAmount in currencies)
                Add(uid, currencyAmount);
            return true;
        }


        public bool Sub(Uid uid, CurrencyAmount currencyAmount)
        {
            // Debits through the same get-or-create path, so a Sub for an unknown owner also
            // creates a wallet first.
            var wallet = _walletService.GetOrCreate(uid);
            wallet.Sub(currencyAmount);

            return true;
        }

        public IWallet GetOrCreateWallet(Uid ownerId)
        {
            return _walletService.GetOrCreate(ownerId);
        }

        public bool Move(Uid fromWalletUid, Uid toWalletUid, CurrencyAmount currencyAmount)
        {
            return true;
        }

        public int ConvertCurrency(Uid walletUid, string fromCurrencyId, string toCurrencyId, long amount)
        {
            return 1;
        }

        public float GetConversionRate(string fromCurrencyId, string toCurrencyId)
        {
            return 1;
        }
    }
}
