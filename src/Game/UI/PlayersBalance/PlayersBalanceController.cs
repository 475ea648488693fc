/*
 * Shows the player's money balance and a short-lived list of money gains and losses in a UI
 * Toolkit tree. The constructor fixes the money currency id and Initialize subscribes to wallet
 * change signals. InitializeUI must then be given the root element and the player's wallet id
 * before anything is drawn; until then the handlers find null elements and return. Each matching
 * change refreshes the balance label and inserts a transaction row at the top. A self-rescheduling
 * timer on the root counts each row down, fades it out and removes it about fifteen seconds after
 * it appeared.
 */
using System;
using System.Collections.Generic;
using Core.IdMapping;
using Game.Currency;
using Game.Wallets;
using Game.Wallets.Impls;
using Game.Core.Uids;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.PlayersBalance
{
    public class PlayersBalanceController : IInitializable, IDisposable
    {
        private readonly IWalletService _walletService;
        private readonly SignalBus _signalBus;
        
        private VisualElement _root;
        private VisualElement _transactionsList;
        private Label _balanceAmount;
        private VisualElement _balanceIcon;
        
        /// <summary>
        /// Resolved once in the constructor; the same id picks the icon, reads the balance and
        /// filters incoming signals.
        /// </summary>
        private readonly Uid _moneyCurrencyUid;
        /// <summary>
        /// Set by InitializeUI; OnWalletCurrencyChanged reacts only to events whose wallet id
        /// equals this value.
        /// </summary>
        private Uid _playerWalletUid;
        
        /// <summary>
        /// Time.time of the previous UpdateTransactions tick, used to work out the seconds to take
        /// off each countdown. Time.time is scaled game time, so countdowns stop while the time
        /// scale is zero.
        /// </summary>
        private float _lastUpdateTime;
        /// <summary>
        /// Seconds a row lives from insertion; the last FadeOutDuration of that time is spent in
        /// the exit style before the row is removed.
        /// </summary>
        private const float TransactionDisplayTime = 15f;
        private const float FadeOutDuration = 0.5f;
        private const float UpdateInterval = 0.016f; // ~60fps в секундах
        /// <summary>
        /// Keyed by a fresh Guid per row, so two equal deltas still get separate entries.
        /// </summary>
        private readonly Dictionary<Guid, TransactionData> _activeTransactions = new();

        /// <summary>
        /// Per-row countdown state, changed in place by UpdateTransactions.
        /// </summary>
        private class TransactionData
        {
            public VisualElement Element { get; set; }
            public float RemainingTime { get; set; }
            public bool IsFadingOut { get; set; }
        }

        public PlayersBalanceController(
            IWalletService walletService,
            SignalBus signalBus)
        {
            _walletService = walletService;
            _signalBus = signalBus;
            _moneyCurrencyUid = UidMappingService.GetOrCreateUid("C_Money");
        }

        public void Initialize()
        {
            // The subscription exists before InitializeUI, so events can arrive before the UI
            // does; the handlers then find null elements and change nothing on screen.
            _signalBus.Subscribe<WalletCurrencyChangedSignal>(OnWalletCurrencyChanged);
        }

        public void Dispose()
        {
            // TryUnsubscribe does not throw when no matching subscription is registered.
            _signalBus?.TryUnsubscribe<WalletCurrencyChangedSignal>(OnWalletCurrencyChanged);
        }

        /// <summary>
        /// Element names queried below must match the UXML. If one is missing, its query returns
        /// null and the matching feature (icon, balance text or transaction list) silently does
        /// nothing.
        /// </summary>
        public void InitializeUI(VisualElement root, Uid playerWalletUid)
        {
            _root = root;
            _playerWalletUid = playerWalletUid;
            
            _transactionsList = _root.Q<VisualElement>("transactions-list");
            _balanceAmount = _root.Q<Label>("balance-amount");
            _balanceIcon = _root.Q<VisualElement>("balance-icon");
            
            LoadCurrencyIcon();
            UpdateBalance();
            
            // Starts the timer chain that lives on _root's scheduler.
            StartTransactionUpdateLoop();
        }

        private void LoadCurrencyIcon()
        {
            if (_balanceIcon == null)
                return;

            var sprite = _moneyCurrencyUid.GetIcon();
            if (sprite != null)
            {
                SetSpriteAsBackground(_balanceIcon, sprite);
            }
        }

        /// <summary>
        /// Copies only the sprite's pixel rectangle into a new RGBA32 texture, so the background
        /// shows that sprite even when it sits inside a larger texture. For example, a sprite with
        /// rect (64, 0, 32, 32) yields a 32x32 texture. Each call allocates a new texture.
        /// </summary>
        private static void SetSpriteAsBackground(VisualElement element, Sprite sprite)
        {
            if (sprite == null || element == null)
                return;

            Texture2D sourceTexture = sprite.texture;
            Rect rect = sprite.rect;
            
            Texture2D croppedTexture;
            
            // Non-readable textures cannot be read with GetPixels, so the texture is copied
            // through a temporary render texture and read back. That path blits the whole texture
            // into a texture-sized target and reads back only the sprite's rect.
            if (!sourceTexture.isReadable)
            {
                RenderTexture temporaryRT = RenderTexture.GetTemporary(
                    sourceTexture.width, 
                    sourceTexture.height, 
                    0, 
                    RenderTextureFormat.ARGB32, 
                    RenderTextureReadWrite.Linear);
                
                // ReadPixels reads from whichever render texture is active, so the temporary one
                // is made active here and the previous one is restored after the read.
                RenderTexture previousActive = RenderTexture.active;
                RenderTexture.active = temporaryRT;
                Graphics.Blit(sourceTexture, temporaryRT);
                
                // The int casts truncate fractional rect sizes.
                croppedTexture = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGBA32, false);
                croppedTexture.ReadPixels(
                    new Rect(rect.x, rect.y, rect.width, rect.height), 
                    0, 
                    0);
                // Apply uploads the pixels that were read so the texture can be drawn.
                croppedTexture.Apply();
                
                RenderTexture.active = previousActive;
                // Temporary render textures come from a pool and must be handed back.
                RenderTexture.ReleaseTemporary(temporaryRT);
            }
            else
            {
                croppedTexture = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGBA32, false);
                Color[] pixels = sourceTexture.GetPixels(
                    (int)rect.x, 
                    (int)rect.y, 
                    (int)rect.width, 
                    (int)rect.height);
                croppedTexture.SetPixels(pixels);
                croppedTexture.Apply();
            }
            
            element.style.backgroundImage = new StyleBackground(croppedTexture);
            // A white tint draws the texture's own colors unchanged.
            element.style.unityBackgroundImageTintColor = Color.white;
        }

        private void UpdateBalance()
        {
            if (_balanceAmount == null)
                return;
                
            // The balance comes from the wallet that GetOrCreatePlayer returns, not from a lookup
            // by _playerWalletUid.
            var wallet = _walletService.GetOrCreatePlayer();
            var balance = wallet.Get(_moneyCurrencyUid);
            _balanceAmount.text = balance.ToString();
        }

        private void OnWalletCurrencyChanged(WalletCurrencyChangedSignal signal)
        {
            var evt = signal.Event;
            // Events for other currencies or for other wallets are ignored.
            if (evt.CurrencyId != _moneyCurrencyUid || evt.Id != _playerWalletUid)
                return;
                
            var delta = evt.Delta;
            // A zero change neither refreshes the label nor adds a row.
            if (delta == 0) 
                return;

            UpdateBalance();
            AddTransaction(delta);
        }

        private void AddTransaction(long delta)
        {
            if (_transactionsList == null)
                return;

            var transactionElement = new VisualElement();
            transactionElement.AddToClassList("transaction-item");
            
            var isPositive = delta > 0;
            transactionElement.AddToClassList(isPositive ? "transaction-item-positive" : "transaction-item-negative");

            var iconLabel = new Label(isPositive ? "+" : "-");
            iconLabel.AddToClassList("transaction-icon");
            iconLabel.AddToClassList(isPositive ? "transaction-icon-positive" : "transaction-icon-negative");

            // The sign is carried by the icon label, so the text uses the absolute value: a delta
            // of -250 gives "-" and "250 монет".
            var textLabel = new Label($"{Math.Abs(delta)} монет");
            textLabel.AddToClassList("transaction-text");
            textLabel.AddToClassList(isPositive ? "transaction-text-positive" : "transaction-text-negative");

            transactionElement.Add(iconLabel);
            transactionElement.Add(textLabel);

            // The row starts in the exit style and switches to the enter style 50 ms after
            // insertion. This gives the style transitions defined for these classes a change to
            // animate when the row appears.
            transactionElement.AddToClassList("transaction-item-exit");
            
            // Index 0 puts the newest row at the top.
            _transactionsList.Insert(0, transactionElement);

            transactionElement.schedule.Execute(() => {
                transactionElement.RemoveFromClassList("transaction-item-exit");
                transactionElement.AddToClassList("transaction-item-enter");
            }).StartingIn(50); 

            var transactionId = Guid.NewGuid();
            _activeTransactions[transactionId] = new TransactionData
            {
                Element = transactionElement,
                RemainingTime = TransactionDisplayTime,
                IsFadingOut = false
            };
        }

        /// <summary>
        /// Records the start time so that the first tick sees almost no elapsed time.
        /// </summary>
        private void StartTransactionUpdateLoop()
        {
            if (_root == null)
                return;

            _lastUpdateTime = Time.time;
            UpdateTransactions();
        }

        /// <summary>
        /// Runs as a chain in which each tick schedules the next on _root: every 16 ms while rows
        /// exist and every 1000 ms while none do. The chain stops once the list or the root is
        /// null.
        /// </summary>
        private void UpdateTransactions()
        {
            if (_transactionsList == null || _root == null)
                return;

            var currentTime = Time.time;
            // After an idle wait, the first tick can subtract up to about a second from a row that
            // was added during that wait.
            var deltaTime = currentTime - _lastUpdateTime;
            _lastUpdateTime = currentTime;

            if (_activeTransactions.Count == 0)
            {
                // Если нет транзакций, проверяем реже
                _root.schedule.Execute(UpdateTransactions).StartingIn(1000);
                return;
            }
            
            // Keys are collected and removed after the loop because a Dictionary cannot be
            // modified while it is being enumerated.
            var transactionsToRemove = new List<Guid>();

            foreach (var kvp in _activeTransactions)
            {
                var transaction = kvp.Value;
                
                // A row marked on an earlier tick leaves the dictionary on this tick; its element
                // stays on screen until the scheduled removal below runs.
                if (transaction.IsFadingOut)
                {
                    transactionsToRemove.Add(kvp.Key);
                    continue;
                }

                transaction.RemainingTime -= deltaTime;

                // Example: starting at 15, the countdown reaches 0.5 after about 14.5 seconds of
                // game time. The row then switches to its exit style and is taken off screen 500
                // ms later.
                if (transaction.RemainingTime <= FadeOutDuration)
                {
                    transaction.IsFadingOut = true;
                    transaction.Element.RemoveFromClassList("transaction-item-enter");
                    transaction.Element.AddToClassList("transaction-item-exit");
                    
                    var transactionId = kvp.Key;
                    var element = transaction.Element;
                    
                    // By the time this runs, the earlier loop has usually removed the dictionary
                    // entry already, and Remove on a missing key just returns false. The parent
                    // check skips rows already detached from the list.
                    transaction.Element.schedule.Execute(() =>
                    {
                        _activeTransactions.Remove(transactionId);
                        if (element.parent == _transactionsList)
                        {
                            _transactionsList.Remove(element);
                        }
                    }).StartingIn((long)(FadeOutDuration * 1000)); 
                }
            }

            foreach (var key in transactionsToRemove)
            {
                _activeTransactions.Remove(key);
            }

            _root.schedule.Execute(UpdateTransactions).StartingIn(16);
        }
    }
}
