/*
 * Serves currency entries from the CurrenciesData config and handles a missing Data or array by
 * returning default, an empty array or false. Once data has loaded, OnDataLoaded preloads each
 * currency's CurrencyData asset by name and attaches the entry to it. CurrencyAssets.Get can then
 * return assets that carry their config.
 */
using Db.Assets;
using Db.Utils;
using System.Linq;
using Game.Core.Uids;

namespace Db.Currencies.Impls
{
    public class CurrenciesBase : ARemoteBase<CurrenciesDataVo>, ICurrenciesBase
    {
        protected override string AssetName => "CurrenciesData";

        public CurrencyVo GetCurrency(Uid id)
        {
            Initialize();
            return Data?.currencies?.FirstOrDefault(c => c.id == id) ?? default;
        }

        public CurrencyVo[] GetAllCurrency()
        {
            Initialize();
            return Data?.currencies ?? System.Array.Empty<CurrencyVo>();
        }

        public bool TryGetCurrency(Uid id, out CurrencyVo currencyVo)
        {
            Initialize();
            if (Data?.currencies == null)
            {
                currencyVo = default;
                return false;
            }

            foreach (var vo in Data.currencies)
            {
                if (vo.id == id)
                {
                    currencyVo = vo;
                    return true;
                }
            }

            currencyVo = default;
            return false;
        }

        protected override string GetRemoteJson() => string.Empty;

        protected override void OnDataLoaded()
        {
            var currencies = Data?.currencies;

            if (currencies == null) return;

            foreach (var vo in currencies)
            {
                // When the asset exists, Preload adds it with Dictionary.Add, so a repeated id in
                // the config or a second load throws here.
                var data = CurrencyAssets.Preload(vo.id, vo.currencyName);

                // A missing asset comes back as null, and that currency gets no entry attached.
                if (data)
                {
                    data.vo = vo;
                }
            }
        }
    }
}
