/*
 * Pairs a currency Uid with a long quantity and adds lookups that resolve that Uid through
 * CurrencyAssets to an icon sprite or a maximum stack size. These lookups return null or 0 when
 * the Uid is empty or no asset is found.
 */
using System;
using System.Runtime.CompilerServices;
using Db.Assets;
using Db.Currencies.Impls;
using Game.Core.Uids;
using UnityEngine;

namespace Game.Currency
{
    [Serializable]
    public struct CurrencyAmount
    {
        public Uid Uid;
        public long Value;

        public CurrencyAmount(Uid uid = default, long value = 0)
        {
            Value = value;
            Uid = uid;
        }

        /// <summary>
        /// Turns the string id into a Uid through UidMappingService.GetOrCreateUid, so a string not
        /// seen before still gets a Uid instead of failing.
        /// </summary>
        public CurrencyAmount(string uid = "", long value = 0)
        {
            Value = value;
            Uid = global::Core.IdMapping.UidMappingService.GetOrCreateUid(uid);
        }
    }

    public static class CurrencyAmountExtensions
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Sprite GetIcon(this CurrencyAmount amount)
        {
            if (amount.Uid == Uid.Empty)
                return null;
            var currency = CurrencyAssets.Get(amount.Uid);
            return (currency == null) ? null : currency.icon;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Sprite GetIcon(this Uid uid)
        {
            if (uid == Uid.Empty)
                return null;
            var currency = CurrencyAssets.Get(uid);
            return (currency == null) ? null : currency.icon;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static long GetAmountInStack(this CurrencyAmount amount)
        {
            if (amount.Uid == Uid.Empty)
                return 0;
            CurrencyData currency = CurrencyAssets.Get(amount.Uid);
            // Reads maxStackSize from the asset's vo data and ignores the stored Value; for
            // example, an amount of 7 of a currency that stacks to 100 returns 100.
            return (currency == null) ? 0 : currency.vo.maxStackSize;
        }
    }
}
