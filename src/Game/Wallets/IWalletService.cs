using Game.Core.Uids;

namespace Game.Wallets
{
    /// <summary>
    /// Сервис для управления кошельками.
    /// </summary>
    public interface IWalletService
    {
        IWallet GetOrCreate(Uid uid);

        /// <summary>
        /// The player wallet needs no Uid argument, unlike GetOrCreate.
        /// </summary>
        IWallet GetOrCreatePlayer();
    }
}
