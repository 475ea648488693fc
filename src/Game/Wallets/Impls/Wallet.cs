/*
 * Holds one owner's balance for each currency in a dictionary keyed by currency id. Add and Sub
 * change a balance and raise OnWalletChanged with the previous and new amounts. Set writes a
 * balance without raising the event, which is how WalletService restores saved balances. Sub
 * checks Has first, so a failed Sub leaves the balance unchanged and raises no event.
 */
using Game.Core.Uids;
using Game.Currency;

namespace Game.Wallets.Impls
{
    // 화폐 보관 클래스
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    [Serializable]
    public sealed class Wallet : IWallet
    {
        // wallet의 소유자(플레이어, NPC 등) ID
        public Uid Id { get; }

        /// <summary>
        /// A currency with no entry reads as 0 through Get. Entries are never removed, so a
        /// currency spent down to 0 keeps its entry.
        /// </summary>
        private readonly Dictionary<Uid, long> _currencies = new();

        /// <summary>
        /// 특정 NPC/플레이어 소유의 지갑을 생성.
        /// </summary>
        public Wallet(Uid ownerId)
        {
            Id = ownerId;
        }

        public long Get(Uid currencyId)
        {
            return _currencies.GetValueOrDefault(currencyId);
        }

        public void Set(CurrencyAmount currencyAmount)
        {
            // Overwrites the balance without raising OnWalletChanged.
            _currencies[currencyAmount.Uid] = currencyAmount.Value;
        }

        public bool Add(CurrencyAmount currencyAmount)
        {
            var previousAmount = Get(currencyAmount.Uid);
            var newAmount = previousAmount + currencyAmount.Value;
            _currencies[currencyAmount.Uid] = newAmount;
            // The event's CurrencyAmount carries the new total, not the amount added. For example,
            // 100 plus 30 reports previous 100, new 130 and amount 130.
            OnWalletChanged?.Invoke(new WalletChangeEvent(currencyAmount.Uid, previousAmount, newAmount,
                new global::Game.Currency.CurrencyAmount(currencyAmount.Uid, newAmount), Id));
            return true;
        }

        /// <summary>
        /// 여러 화폐를 Add
        /// </summary>
        public bool Add(CurrencyAmount[] currencies)
        {
            var success = true;
            // Entries are applied in order. If one Add fails, the result becomes false, but
            // entries already added stay added.
            foreach (var currency in currencies)
                if (!Add(currency))
                    success = false;
            return success;
        }

        public bool Sub(CurrencyAmount currencyAmount)
        {
            // Fails when the currency is missing or the balance is too low. For example, a balance
            // of 50 against a cost of 80 returns false, and nothing changes or fires.
            if (!Has(currencyAmount)) return false;
            var previousAmount = Get(currencyAmount.Uid);
            var newAmount = previousAmount - currencyAmount.Value;
            _currencies[currencyAmount.Uid] = newAmount;
            OnWalletChanged?.Invoke(new WalletChangeEvent(currencyAmount.Uid, previousAmount, newAmount,
                new global::Game.Currency.CurrencyAmount(currencyAmount.Uid, newAmount), Id));
            return true;
        }

        public bool Has(CurrencyAmount currencyAmount)
        {
            // A currency with no entry fails even for a cost of 0, while Get reads the same
            // currency as 0.
            return _currencies.TryGetValue(currencyAmount.Uid, out var cost) && cost >= currencyAmount.Value;
        }

        public IReadOnlyDictionary<Uid, long> GetAll()
        {
            // Returns the backing dictionary itself, so callers see later changes to it.
            return _currencies;
        }

        public event Action<WalletChangeEvent> OnWalletChanged;
    }
}
