using System;
using System.Collections.Generic;
using Game.Core.Uids;
using Game.Currency;

namespace Game.Wallets
{
    /// <summary>
    /// Интерфейс кошелька для управления валютой игрока и NPC.
    /// 
    /// ФУНКЦИИ:
    /// - Хранение и управление валютой
    /// - Уведомления об изменениях через событие OnWalletChanged
    /// - Операции добавления/вычитания валюты
    /// - Проверка наличия средств
    /// 
    /// ИСПОЛЬЗОВАНИЕ:
    /// - Завязан на Uid, а не на GameObject
    /// - Работает как для игрока, так и для NPC
    /// </summary>
    public interface IWallet
    {
        Uid Id { get; }

        /// <summary>
        /// Amounts are long, so balances can go beyond the int range.
        /// </summary>
        long Get(Uid currencyId);
        void Set(CurrencyAmount currencyAmount);

        bool Add(CurrencyAmount currencyAmount);
        /// <summary>
        /// Adds several amounts in one call and returns a single bool for the whole batch.
        /// </summary>
        bool Add(CurrencyAmount[] currencies);

        bool Sub(CurrencyAmount currencyAmount);
        bool Has(CurrencyAmount currencyAmount);

        IReadOnlyDictionary<Uid, long> GetAll();

        /// <summary>
        /// A nullable event type, which is null while no handler is attached.
        /// </summary>
        event Action<WalletChangeEvent>? OnWalletChanged;
    }
}
