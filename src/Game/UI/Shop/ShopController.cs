/*
 * Runs the shop window. Buy mode lists the currencies of one type from the shop service, and sell
 * mode lists the player's inventory cells that may be sold; each row is built from the ShopItem
 * template. Initialize loads the template and subscribes to wallet changes, and InitializeUI must
 * then be called once with the root to bind elements and open the Ingredient tab. Buy and sell
 * clicks go through the shop service, and on success the list and the money label are rebuilt; a
 * money change in the wallet does the same. Show and Hide ignore calls until the UI is initialized
 * and attached to a panel.
 */
using Cysharp.Threading.Tasks;
using Db.Currencies;
using Game.Characters.Interfaces;
using Game.Currency;
using Game.Inventory;
using Game.Inventory.Domain;
using Game.Shop;
using Game.Wallets;
using Game.Wallets.Impls;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;
using IInventoryService = Game.Inventory.IInventoryService;

namespace Game.UI.Shop
{
    public class ShopController : IInitializable, System.IDisposable
    {
        /// <summary>
        /// The id of the money currency is mapped to a Uid in the constructor. That Uid is used for
        /// prices, for the balance label and for filtering wallet signals.
        /// </summary>
        private const string MONEY_CURRENCY_ID = "C_Money";
        
        private readonly IShopService _shopService;
        private readonly IWalletService _walletService;
        private readonly IInventoryService _inventoryService;
        private readonly ICurrenciesBase _currenciesBase;
        private readonly IPlayer _player;
        private readonly SignalBus _signalBus;

        private VisualElement _root;
        private VisualElement _shopWindow;
        private VisualElement _itemsContainer;
        private ScrollView _scrollView;
        private Label _moneyAmount;
        private VisualElement _moneyIcon;
        private Button _closeButton;
        private Button _sellTabButton;

        private ECurrencyType _currentTabType;
        /// <summary>
        /// This is true while the sell tab is shown. _currentTabType keeps the last buy tab but is
        /// not used for listing then.
        /// </summary>
        private bool _isSellTab = false;
        /// <summary>
        /// Holds only the four buy tabs; the sell button is kept separately in _sellTabButton.
        /// </summary>
        private System.Collections.Generic.Dictionary<Button, ECurrencyType> _tabButtons = new();
        
        /// <summary>
        /// This flag tracks only what Show and Hide set. IsOpen and Toggle read it, not the
        /// element's style.
        /// </summary>
        private bool _isVisible = false;
        private bool _isInitialized = false;

        private VisualTreeAsset _shopItemTemplate;
        private Core.Uids.Uid _moneyCurrencyUid;

        public ShopController(
            IShopService shopService,
            IWalletService walletService,
            IInventoryService inventoryService,
            ICurrenciesBase currenciesBase,
            IPlayer player,
            SignalBus signalBus)
        {
            _shopService = shopService;
            _walletService = walletService;
            _inventoryService = inventoryService;
            _currenciesBase = currenciesBase;
            _player = player;
            _signalBus = signalBus;
            _moneyCurrencyUid = global::Core.IdMapping.UidMappingService.GetOrCreateUid(MONEY_CURRENCY_ID);
        }

        public void Initialize()
        {
            LoadTemplates();
            _signalBus.Subscribe<WalletCurrencyChangedSignal>(OnWalletChanged);
        }

        public void Dispose()
        {
            // TryUnsubscribe lets Dispose run even if Initialize never subscribed.
            _signalBus?.TryUnsubscribe<WalletCurrencyChangedSignal>(OnWalletChanged);
        }

        private void LoadTemplates()
        {
            _shopItemTemplate = Resources.Load<VisualTreeAsset>("Prefabs/Ui/Shop/ShopItem");
            
            if (_shopItemTemplate == null)
            {
                // This only logs. The template stays null, and both list refreshes instantiate
                // from it.
                Debug.LogError("[ShopController] ShopItem.uxml not found in Resources!");
            }
        }

        public void InitializeUI(VisualElement root)
        {
            // InitializeUI runs once; later calls, and calls with a null root, are ignored.
            if (_isInitialized || root == null)
                return;

            _root = root;
            
            _shopWindow = _root.Q<VisualElement>("shop-window");
            _itemsContainer = _root.Q<VisualElement>("shop-items-container");
            _scrollView = _root.Q<ScrollView>("shop-scroll-view");
            _moneyAmount = _root.Q<Label>("money-amount");
            _moneyIcon = _root.Q<VisualElement>("money-icon");
            _closeButton = _root.Q<Button>("shop-close-button");

            SetupTabs();
            SetupCloseButton();
            LoadMoneyIcon();
            UpdateMoneyDisplay();
            
            // Opening on Ingredient fills the list and marks the active tab before the window is
            // first shown.
            SwitchToTab(ECurrencyType.Ingredient);
            
            // The flag is set last, so Show and Hide stay inert until every element is bound.
            _isInitialized = true;
        }

        private void SetupTabs()
        {
            var tabIngredient = _root.Q<Button>("tab-ingredient");
            var tabResource = _root.Q<Button>("tab-resource");
            var tabSpecial = _root.Q<Button>("tab-special");
            var tabWeapon = _root.Q<Button>("tab-weapon");
            _sellTabButton = _root.Q<Button>("tab-sell");

            // A missing tab button would become a null dictionary key, which throws, so the layout
            // must provide all four buy tabs and the sell tab.
            _tabButtons[tabIngredient] = ECurrencyType.Ingredient;
            _tabButtons[tabResource] = ECurrencyType.Resource;
            _tabButtons[tabSpecial] = ECurrencyType.Special;
            _tabButtons[tabWeapon] = ECurrencyType.Weapon;

            foreach (var tab in _tabButtons.Keys)
            {
                // The handler looks up the type through the captured button when clicked; each
                // foreach iteration has its own variable, so every tab keeps its own type.
                tab.clicked += () => SwitchToTab(_tabButtons[tab]);
            }

            _sellTabButton.clicked += () => SwitchToSellTab();
        }

        private void SetupCloseButton()
        {
            if (_closeButton == null)
                return;

            _closeButton.clicked += Hide;
        }

        private void LoadMoneyIcon()
        {
            if (_moneyIcon == null)
                return;

            var icon = _moneyCurrencyUid.GetIcon();
            if (icon != null)
            {
                SetSpriteAsBackground(_moneyIcon, icon);
            }
        }

        private void SwitchToTab(ECurrencyType type)
        {
            _currentTabType = type;
            _isSellTab = false;
            UpdateTabButtons();
            RefreshItems();
        }

        private void SwitchToSellTab()
        {
            _isSellTab = true;
            UpdateTabButtons();
            RefreshItems();
        }

        /// <summary>
        /// Exactly one button ends with shop-tab-active: the sell button in sell mode, otherwise
        /// the buy tab whose type equals _currentTabType.
        /// </summary>
        private void UpdateTabButtons()
        {
            foreach (var kvp in _tabButtons)
            {
                var tab = kvp.Key;
                var type = kvp.Value;
                
                if (_isSellTab)
                {
                    tab.RemoveFromClassList("shop-tab-active");
                }
                else
                {
                    if (type == _currentTabType)
                        tab.AddToClassList("shop-tab-active");
                    else
                        tab.RemoveFromClassList("shop-tab-active");
                }
            }
            
            if (_isSellTab)
            {
                _sellTabButton.AddToClassList("shop-tab-active");
            }
            else
            {
                _sellTabButton.RemoveFromClassList("shop-tab-active");
            }
        }

        private void RefreshItems()
        {
            if (_itemsContainer == null)
                return;

            // Every refresh rebuilds the rows from scratch, and the old click callbacks go away
            // with the removed elements.
            _itemsContainer.Clear();

            if (_isSellTab)
            {
                RefreshSellItems();
            }
            else
            {
                RefreshBuyItems();
            }
        }

        private void RefreshBuyItems()
        {
            var currencies = _shopService.GetCurrenciesByType(_currentTabType);
            
            foreach (var currency in currencies)
            {
                var itemElement = _shopItemTemplate.Instantiate();
                SetupBuyItem(itemElement, currency);
                _itemsContainer.Add(itemElement);
            }
        }

        private void RefreshSellItems()
        {
            var inventoryUid = GetPlayerInventoryUid();
            if (!_inventoryService.TryGetInventory(inventoryUid, out var inventory))
                return;

            // The row keeps the real slot index i, because selling works by slot. For example, the
            // cells [empty, Wood] give one row bound to slot 1.
            for (int i = 0; i < inventory.Cells.Count; i++)
            {
                var cell = inventory.Cells[i];
                if (cell.IsEmpty)
                    continue;

                if (!_currenciesBase.TryGetCurrency(cell.Currency.Uid, out var currencyVo))
                    continue;

                if (!currencyVo.availableInShop)
                    continue;

                // Money is never listed for sale, even when it is marked availableInShop.
                if (currencyVo.type == ECurrencyType.Money)
                    continue;

                var itemElement = _shopItemTemplate.Instantiate();
                SetupSellItem(itemElement, cell, i, currencyVo);
                _itemsContainer.Add(itemElement);
            }
        }

        private void SetupBuyItem(VisualElement itemElement, CurrencyVo currencyVo)
        {
            var nameLabel = itemElement.Q<Label>("item-name");
            var iconElement = itemElement.Q<VisualElement>("item-icon");
            var priceLabel = itemElement.Q<Label>("item-price");
            var priceContainer = itemElement.Q<VisualElement>("item-price-container");

            if (nameLabel != null)
            {
                // Falls back to currencyName when displayName is null or empty.
                nameLabel.text = string.IsNullOrEmpty(currencyVo.displayName) 
                    ? currencyVo.currencyName 
                    : currencyVo.displayName;
            }

            var icon = currencyVo.id.GetIcon();
            if (icon != null && iconElement != null)
            {
                SetSpriteAsBackground(iconElement, icon);
            }

            if (priceLabel != null)
            {
                priceLabel.text = currencyVo.price.ToString();
            }

            // Affordability is checked against the wallet's money when the row is built. For
            // example, a price of 30 with 25 money greys the price, and clicks on that row do
            // nothing.
            var wallet = _walletService.GetOrCreatePlayer();
            var priceAmount = new CurrencyAmount(_moneyCurrencyUid, currencyVo.price);
            var canAfford = wallet.Has(priceAmount);
            
            if (!canAfford)
            {
                priceLabel?.AddToClassList("shop-item-price-disabled");
            }
            else
            {
                priceLabel?.RemoveFromClassList("shop-item-price-disabled");
            }

            // The click uses the value from when the row was built; rows are rebuilt after each
            // purchase and each money change.
            bool canAffordLocal = canAfford;

            itemElement.RegisterCallback<ClickEvent>(_ => 
            {
                OnBuyItemClicked(currencyVo.id, canAffordLocal);
            });
        }

        private void SetupSellItem(VisualElement itemElement, IInventoryCell cell, int slotIndex, CurrencyVo currencyVo)
        {
            var nameLabel = itemElement.Q<Label>("item-name");
            var iconElement = itemElement.Q<VisualElement>("item-icon");
            var priceLabel = itemElement.Q<Label>("item-price");

            if (nameLabel != null)
            {
                nameLabel.text = string.IsNullOrEmpty(currencyVo.displayName) 
                    ? currencyVo.currencyName 
                    : currencyVo.displayName;
            }

            var icon = cell.Currency.GetIcon();
            if (icon != null && iconElement != null)
            {
                SetSpriteAsBackground(iconElement, icon);
            }

            if (priceLabel != null)
            {
                // The shown price is the unit price times the amount in the cell. For example, a
                // price of 5 with 12 in the cell shows 60.
                long sellPrice = currencyVo.price * cell.Currency.Value;
                priceLabel.text = sellPrice.ToString();
            }

            itemElement.RegisterCallback<ClickEvent>(_ => 
            {
                OnSellItemClicked(slotIndex);
            });
        }

        private void OnBuyItemClicked(Core.Uids.Uid currencyId, bool canAfford)
        {
            // Unaffordable rows stay clickable but are ignored here.
            if (!canAfford)
                return;

            // Each click buys one unit.
            if (_shopService.BuyCurrency(_player.Uid, currencyId, 1))
            {
                RefreshItems();
                UpdateMoneyDisplay();
            }
        }

        private void OnSellItemClicked(int slotIndex)
        {
            if (_shopService.SellCurrency(_player.Uid, slotIndex))
            {
                RefreshItems();
                UpdateMoneyDisplay();
            }
        }

        private void UpdateMoneyDisplay()
        {
            if (_moneyAmount == null)
                return;

            var wallet = _walletService.GetOrCreatePlayer();
            long money = wallet.Get(_moneyCurrencyUid);
            _moneyAmount.text = money.ToString();
        }

        private Core.Uids.Uid GetPlayerInventoryUid()
        {
            // Uses the player's own Uid as the inventory key when such an inventory exists,
            // otherwise the Uid mapped from INV_Player. If neither inventory exists,
            // RefreshSellItems shows no rows.
            if (_inventoryService.TryGetInventory(_player.Uid, out _))
                return _player.Uid;

            return global::Core.IdMapping.UidMappingService.GetOrCreateUid("INV_Player");
        }

        private void OnWalletChanged(WalletCurrencyChangedSignal signal)
        {
            // Only money changes are handled, since prices and affordability depend on money
            // alone. This also runs while the window is hidden.
            if (signal.Event.CurrencyId == _moneyCurrencyUid)
            {
                UpdateMoneyDisplay();
                RefreshItems();
            }
        }

        public void Show()
        {
            // Show requires InitializeUI to have run and the root to be attached to a panel.
            // Otherwise nothing happens and _isVisible keeps its value.
            if (!_isInitialized || _root == null || _root.panel == null)
                return;
                
            _isVisible = true;
            _root.style.display = DisplayStyle.Flex;
            // Rebuilding on show picks up inventory changes made while the window was hidden.
            RefreshItems();
            UpdateMoneyDisplay();
            
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        public void Hide()
        {
            if (!_isInitialized || _root == null || _root.panel == null)
                return;
                
            _isVisible = false;
            _root.style.display = DisplayStyle.None;
            
            // Hiding returns the cursor to hidden and locked.
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        public void Toggle()
        {
            if (_isVisible)
                Hide();
            else
                Show();
        }

        public bool IsOpen()
        {
            return _isVisible;
        }

        /// <summary>
        /// Caches textures cut from sprites. It is static, so all instances share it, and the shown
        /// code never removes entries.
        /// </summary>
        private static readonly System.Collections.Generic.Dictionary<Sprite, Texture2D> _extractedTextures = new();

        /// <summary>
        /// Copies the sprite's own rectangle into a new texture so an atlas sprite shows alone as a
        /// background. The texture is made once per sprite and reused on later calls.
        /// </summary>
        private static void SetSpriteAsBackground(VisualElement element, Sprite sprite)
        {
            if (sprite == null || element == null)
                return;

            // A cached texture that Unity has destroyed compares equal to null, so it is cut
            // again.
            if (_extractedTextures.TryGetValue(sprite, out var cachedTexture) && cachedTexture != null)
            {
                element.style.backgroundImage = new StyleBackground(cachedTexture);
                element.style.unityBackgroundImageTintColor = Color.white;
                return;
            }

            var sourceTexture = sprite.texture;
            var textureRect = sprite.rect;
            
            Texture2D extractedTexture;
            
            // Textures that are not readable can't use GetPixels, so they are copied through a
            // temporary render texture and read back with ReadPixels.
            if (!sourceTexture.isReadable)
            {
                var tempRT = RenderTexture.GetTemporary(
                    sourceTexture.width,
                    sourceTexture.height,
                    0,
                    RenderTextureFormat.ARGB32,
                    RenderTextureReadWrite.sRGB);
                
                // The active render texture is saved because ReadPixels reads from whatever is
                // active; it is restored after the read.
                var previousActive = RenderTexture.active;
                RenderTexture.active = tempRT;
                
                // This blits the whole source texture into a texture-sized target and reads back
                // only the sprite's rect.
                Graphics.Blit(sourceTexture, tempRT);
                
                extractedTexture = new Texture2D(
                    (int)textureRect.width,
                    (int)textureRect.height,
                    TextureFormat.RGBA32,
                    false);
                
                // The read rect is in source texture pixels. For example, a 32x32 sprite at (64,0)
                // in a 256x256 atlas gives a 32x32 texture of just that cell.
                extractedTexture.ReadPixels(
                    new Rect(textureRect.x, textureRect.y, textureRect.width, textureRect.height),
                    0,
                    0);
                extractedTexture.Apply();
                
                RenderTexture.active = previousActive;
                RenderTexture.ReleaseTemporary(tempRT);
            }
            else
            {
                extractedTexture = new Texture2D(
                    (int)textureRect.width,
                    (int)textureRect.height,
                    TextureFormat.RGBA32,
                    false);
                
                // The rect values are cast to int, so fractional sprite rects are truncated.
                var pixels = sourceTexture.GetPixels(
                    (int)textureRect.x,
                    (int)textureRect.y,
                    (int)textureRect.width,
                    (int)textureRect.height);
                
                extractedTexture.SetPixels(pixels);
                extractedTexture.Apply();
            }

            _extractedTextures[sprite] = extractedTexture;
            element.style.backgroundImage = new StyleBackground(extractedTexture);
            // A white tint leaves the texture's colors unchanged.
            element.style.unityBackgroundImageTintColor = Color.white;
        }
    }
}
