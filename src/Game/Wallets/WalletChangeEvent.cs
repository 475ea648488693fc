using Game.Currency;
using Game.Core.Uids;

namespace Game.Wallets
{
    /// <summary>
    /// Wallet 값 변경 이벤트
    /// </summary>
    /// <param name="Id">Wallet의 ID</param>
    /// <param name="CurrencyId">화폐 ID</param>
    /// <param name="PreviousAmount">변경 전 수치</param>
    /// <param name="NewAmount">변경 후 수치</param>
    /// <param name="CurrencyAmount">변경된 화폐 데이터</param>
    public class WalletChangeEvent
    {
        public Uid Id { get; }
        public CurrencyAmount CurrencyAmount { get; }
        public Uid CurrencyId { get; }
        public long PreviousAmount { get; }
        public long NewAmount { get; }
        /// <summary>
        /// Positive for gains and negative for spends, e.g. 30 to 20 gives minus 10.
        /// </summary>
        public long Delta => NewAmount - PreviousAmount;

        public WalletChangeEvent(Uid currencyId, long previousAmount, long newAmount, CurrencyAmount currencyAmount,
            Uid id)
        {
            CurrencyId = currencyId;
            PreviousAmount = previousAmount;
            NewAmount = newAmount;
            CurrencyAmount = currencyAmount;
            Id = id;
        }
    }
}
