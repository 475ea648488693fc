/*
 * Keeps one wallet per owner id and restores them from the save data in the constructor. Every
 * wallet's change event goes to OnWalletCurrencyChanged. That handler fires a
 * WalletCurrencyChangedSignal on the signal bus and then rewrites all wallets into the save data
 * and saves. GetOrCreate creates wallets on demand, so a new wallet first reaches the save data on
 * the next change to any wallet.
 */
using Core.IdMapping;
using Core.SaveSystem.Impls;
using Game.Characters.Interfaces;
using Game.Core.Uids;
using Zenject;

namespace Game.Wallets.Impls
{
    public class WalletCurrencyChangedSignal
    {
        public WalletChangeEvent Event { get; }

        public WalletCurrencyChangedSignal(WalletChangeEvent evt)
        {
            Event = evt;
        }
    }

    public class WalletService : IWalletService
    {
        private readonly IPlayer _player;
        private readonly Zenject.SignalBus _signalBus;
        private readonly GameDataProvider _provider;
        private readonly System.Collections.Generic.Dictionary<Uid, IWallet> _wallets = new();

        public WalletService(IPlayer player, Zenject.SignalBus signalBus, GameDataProvider provider)
        {
            _player = player;
            _signalBus = signalBus;
            _provider = provider;
            // Wallets are built from whatever _provider.Data holds at the time of construction.
            LoadWallets();
        }

        public IWallet GetOrCreate(Uid uid)
        {
            if (!_wallets.TryGetValue(uid, out var wallet))
            {
                wallet = new Wallet(uid);
                // Subscribing here means created wallets signal and save on change, just like
                // loaded wallets.
                if (wallet is Wallet walletImpl)
                    walletImpl.OnWalletChanged += OnWalletCurrencyChanged;
                _wallets[uid] = wallet;
            }

            return wallet;
        }

        public IWallet GetOrCreatePlayer()
        {
            return GetOrCreate(_player.Uid);
        }

        private void OnWalletCurrencyChanged(WalletChangeEvent evt)
        {
            _signalBus.Fire(new WalletCurrencyChangedSignal(evt));
            // The signal fires before the save, so listeners run before the change is written to
            // the save data.
            SaveWallets();
        }

        private void SaveWallets()
        {
            // The save list is cleared and rebuilt from every wallet in memory on each change,
            // rather than patched for one currency.
            _provider.Data.wallets.Clear();
            foreach (var kvp in _wallets)
            {
                var wallet = kvp.Value;

                if (wallet == null)
                    continue;
                var data = new global::Core.SaveSystem.WalletData
                {
                    owner = wallet.Id,
                    currencies = new System.Collections.Generic.List<global::Core.SaveSystem.WalletCurrencyData>()
                };
                foreach (var currency in wallet.GetAll())
                    data.currencies.Add(new global::Core.SaveSystem.WalletCurrencyData
                        { currencyId = currency.Key, value = currency.Value });
                _provider.Data.wallets.Add(data);
            }

            // Each balance change triggers a full save.
            _provider.Save();
        }

        private void LoadWallets()
        {
            // If the save data holds the same owner twice, the later entry wins, because the
            // indexer assignment overwrites the earlier wallet.
            _wallets.Clear();
            foreach (var data in _provider.Data.wallets)
            {
                var wallet = new Wallet(data.owner);
                foreach (var currency in data.currencies)
                    wallet.Set(new global::Game.Currency.CurrencyAmount(currency.currencyId, currency.value));
                // The handler is attached only after the balances are restored.
                wallet.OnWalletChanged += OnWalletCurrencyChanged;
                _wallets[data.owner] = wallet;
            }
        }
    }
}
