using System;

namespace Game.Wallets
{
    /// <summary>
    /// Интерфейс для объектов, которые могут иметь кошелек
    /// </summary>
    public interface IWalletOwner
    {
        /// <summary>
        /// Id is a string here, while IWallet.Id is a Uid.
        /// </summary>
        string Id { get; }
        IWallet Wallet { get; }
        IObservable<IWallet> OnWalletChanged { get; }
    }
}
