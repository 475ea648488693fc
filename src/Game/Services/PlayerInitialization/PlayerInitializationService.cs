/*
 * Gives a new player starting money. On Initialize it reads the first-launch flag from saved game
 * data. Only when that flag is set and the player's wallet holds no money does it add 100 of the
 * money currency through the currency service.
 */
using Core.IdMapping;
using Core.SaveSystem.Impls;
using Game.Characters.Interfaces;
using Game.Core.Uids;
using Game.Currency;
using Game.Wallets;
using Zenject;

namespace Game.Services.PlayerInitialization
{
    /// <summary>
    /// Сервис инициализации данных игрока при первом запуске
    /// </summary>
    public class PlayerInitializationService : IInitializable
    {
        private readonly IWalletService _walletService;
        private readonly ICurrencyService _currencyService;
        private readonly IPlayer _player;
        private readonly GameDataProvider _gameDataProvider;
        /// <summary>
        /// Resolved once in the constructor from the string key through the id mapping service, so
        /// the wallet check and the grant use the same Uid.
        /// </summary>
        private readonly Uid _moneyCurrencyUid;
        
        // Константа начальной суммы золота
        private const long InitialMoneyAmount = 100;
        
        public PlayerInitializationService(
            IWalletService walletService,
            ICurrencyService currencyService,
            IPlayer player,
            GameDataProvider gameDataProvider)
        {
            _walletService = walletService;
            _currencyService = currencyService;
            _player = player;
            _gameDataProvider = gameDataProvider;
            _moneyCurrencyUid = UidMappingService.GetOrCreateUid("C_Money");
        }

        public void Initialize()
        {
            if (IsFirstLaunch())
            {
                InitializePlayerWallet();
            }
        }

        /// <summary>
        /// Проверяет флаг первого запуска
        /// </summary>
        private bool IsFirstLaunch()
        {
            return _gameDataProvider.Data.isFirstLaunch;
        }

        /// <summary>
        /// Инициализирует кошелек игрока начальными денежками
        /// </summary>
        private void InitializePlayerWallet()
        {
            var playerWallet = _walletService.GetOrCreatePlayer();
            
            // Проверяем, есть ли уже деньги у игрока
            long currentMoney = playerWallet.Get(_moneyCurrencyUid);
            // The zero check keeps a repeated run, with the flag still set, from granting the
            // money twice. A wallet with any money, even 1, gets nothing.
            if (currentMoney == 0)
            {
                _currencyService.AddPlayer(new CurrencyAmount(_moneyCurrencyUid, InitialMoneyAmount));
            }
        }
    }
}
