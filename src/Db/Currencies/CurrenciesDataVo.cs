/*
 * Serializable root of the currency config, an array of entries.
 */
using System;

namespace Db.Currencies
{
    [Serializable]
    public class CurrenciesDataVo
    {
        public CurrencyVo[] currencies;
    }
}
