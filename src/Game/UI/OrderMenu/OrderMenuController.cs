/*
 * Drives a UI Toolkit order menu that lists every dish from IDishMenuBase with an icon, a name, a
 * reward and a toggle, and passes each toggle change to IOrderMenuService as AddDish or
 * RemoveDish. Initialize only loads the row template and the money icon from Resources; the
 * element tree arrives later through InitializeUI, and until then Show and Toggle do nothing. Each
 * Show rebuilds the dish list, frees the cursor and raises Opened when the menu goes from hidden
 * to shown; Hide locks the cursor and raises Closed on the reverse change. Sprites are copied into
 * standalone textures, cached per sprite and destroyed in Dispose.
 */
using System;
using System.Collections.Generic;
using Db.DishMenu;
using Game.Core.Uids;
using Game.Currency;
using Game.Services.TavernOrderMenu;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.OrderMenu
{
    public class OrderMenuController : IInitializable, IDisposable
    {
        #region Fields
        
        private readonly IDishMenuBase _dishMenuBase;
        private readonly IOrderMenuService _orderMenuService;
        
        private VisualElement _root;
        private VisualElement _dishesContainer;
        private Button _closeButton;
        private VisualTreeAsset _dishItemTemplate;
        private Sprite _moneyIconSprite;
        /// <summary>
        /// Tracks whether Opened has been raised without a matching Closed, so repeated Show or
        /// Hide calls fire each event only on a real change; IsOpen and Toggle read the root's
        /// display style instead.
        /// </summary>
        private bool _isVisible;
        /// <summary>
        /// Maps each sprite to the texture copy made by CreateTextureFromSprite; the controller
        /// owns these textures and destroys them in Dispose.
        /// </summary>
        private readonly Dictionary<Sprite, Texture2D> _spriteTextureCache = new(64);

        // Visibility events
        public event Action Opened;
        public event Action Closed;

        #endregion

        #region Constructor

        public OrderMenuController(IDishMenuBase dishMenuBase, IOrderMenuService orderMenuService)
        {
            _dishMenuBase = dishMenuBase;
            _orderMenuService = orderMenuService;
        }

        #endregion

        #region IInitializable Implementation

        public void Initialize()
        {
            LoadTemplates();
        }

        /// <summary>
        /// Unhooks the close button and destroys every cached texture; the null check is needed
        /// because a failed copy is stored in the cache as null.
        /// </summary>
        public void Dispose()
        {
            if (_closeButton != null)
            {
                _closeButton.clicked -= OnCloseClicked;
            }

            foreach (var kvp in _spriteTextureCache)
            {
                if (kvp.Value != null)
                {
                    UnityEngine.Object.Destroy(kvp.Value);
                }
            }

            _spriteTextureCache.Clear();
        }

        #endregion

        #region Initialization

        /// <summary>
        /// Stores the root that Show, Hide and Toggle check, so none of them changes the display
        /// before this runs; OrderMenuView.Start calls it once the document has a tree. Each call
        /// subscribes OnCloseClicked again, so it is meant to run once per root.
        /// </summary>
        public void InitializeUI(VisualElement root)
        {
            _root = root;
            
            var window = _root.Q<VisualElement>("order-menu-window");
            // The scroll view is found by USS class rather than by name; if it is missing, the
            // dishes container is searched for across the whole root.
            var scrollView = _root.Q<ScrollView>(null, "order-menu-scroll-view");
            
            if (scrollView != null)
            {
                _dishesContainer = scrollView.Q<VisualElement>("dishes-container");
            }
            else
            {
                _dishesContainer = _root.Q<VisualElement>("dishes-container");
            }
            
            _closeButton = _root.Q<Button>("close-button");

            // The window gets 40% of the panel's resolved width, so a 1920-pixel panel gives a
            // 768-pixel window; when that width is not yet positive, a 40% percent length lets
            // layout resolve it later.
            if (window != null && _root.panel != null)
            {
                var panelWidth = _root.panel.visualTree.resolvedStyle.width;
                if (panelWidth > 0)
                {
                    var halfWidth = panelWidth * 0.40f;
                    window.style.width = new StyleLength(halfWidth);
                }
                else
                {
                    window.style.width = new StyleLength(new Length(40f, LengthUnit.Percent));
                }
                
                // Auto margins on all four sides centre the window in its parent.
                window.style.alignSelf = Align.Center;
                window.style.marginLeft = StyleKeyword.Auto;
                window.style.marginRight = StyleKeyword.Auto;
                window.style.marginTop = StyleKeyword.Auto;
                window.style.marginBottom = StyleKeyword.Auto;
            }

            if (_closeButton != null)
            {
                _closeButton.clicked += OnCloseClicked;
            }
        }

        /// <summary>
        /// A missing asset only logs a warning: with no template CreateDishItem adds no rows, and
        /// with no money sprite the money icon stays hidden.
        /// </summary>
        private void LoadTemplates()
        {
            _dishItemTemplate = Resources.Load<VisualTreeAsset>("Prefabs/Ui/OrderMenu/OrderMenuItem");
            _moneyIconSprite = Resources.Load<Sprite>("Images/Currency/MoneyIcon");
            
            if (_dishItemTemplate == null)
            {
                Debug.LogWarning("[OrderMenuController] OrderMenuItem template not found in Resources");
            }

            if (_moneyIconSprite == null)
            {
                Debug.LogWarning("[OrderMenuController] MoneyIcon sprite not found in Resources");
            }
        }
        
        /// <summary>
        /// Clearing first makes each Show replace the old rows and their toggle callbacks instead
        /// of appending duplicates; without a container from InitializeUI nothing is built.
        /// </summary>
        private void CreateItems()
        {
            if (_dishesContainer == null)
            {
                return;
            }

            _dishesContainer.Clear();

            var dishes = _dishMenuBase.GetAllDishes();
            foreach (var dish in dishes)
            {
                CreateDishItem(dish);
            }
        }

        #endregion

        #region Dish Item Creation

        /// <summary>
        /// Builds one row from the template and skips the dish if the template or its
        /// order-menu-item root is missing. Every child element is optional and is filled only when
        /// found.
        /// </summary>
        private void CreateDishItem(DishVo dishVo)
        {
            if (_dishItemTemplate == null)
            {
                return;
            }

            var item = _dishItemTemplate.CloneTree();
            var itemRoot = item.Q<VisualElement>("order-menu-item");
            if (itemRoot == null)
            {
                return;
            }
            var iconContainer = itemRoot.Q<VisualElement>("dish-icon-container");
            var icon = itemRoot.Q<VisualElement>("dish-icon");
            var nameLabel = itemRoot.Q<Label>("dish-name");
            var priceLabel = itemRoot.Q<Label>("dish-price");
            var moneyIcon = itemRoot.Q<VisualElement>("dish-money-icon");
            var toggle = itemRoot.Q<Toggle>("dish-toggle");

            if (icon != null && iconContainer != null)
            {
                // The dish icon comes from the dish's currency id; with no icon, both the icon and
                // its container are hidden so the row collapses.
                var currencyIcon = dishVo.dishCurrencyId.GetIcon();
                if (currencyIcon != null)
                {
                    SetSpriteAsBackground(icon, currencyIcon);
                    icon.style.display = DisplayStyle.Flex;
                    iconContainer.style.display = DisplayStyle.Flex;
                }
                else
                {
                    icon.style.display = DisplayStyle.None;
                    iconContainer.style.display = DisplayStyle.None;
                }
            }

            if (nameLabel != null)
            {
                nameLabel.text = dishVo.name;
            }

            // A reward of zero or less hides both the price label and the money icon.
            var hasReward = dishVo.reward > 0f;
            if (priceLabel != null)
            {
                if (hasReward)
                {
                    var reward = dishVo.reward;
                    // Whole values print without decimals and others keep up to two: 5.0 shows
                    // "5", 3.10 shows "3.1" and 1.25 shows "1.25". The 0.0001 tolerance makes a
                    // float such as 4.99999 count as whole, so it prints "5".
                    var isWhole = Mathf.Abs(reward - Mathf.Round(reward)) < 0.0001f;
                    priceLabel.text = isWhole ? Mathf.RoundToInt(reward).ToString() : reward.ToString("0.##");
                    priceLabel.style.display = DisplayStyle.Flex;
                }
                else
                {
                    priceLabel.style.display = DisplayStyle.None;
                }
            }
            
            if (moneyIcon != null)
            {
                if (hasReward && _moneyIconSprite != null)
                {
                    SetSpriteAsBackground(moneyIcon, _moneyIconSprite);
                    moneyIcon.style.display = DisplayStyle.Flex;
                }
                else
                {
                    moneyIcon.style.display = DisplayStyle.None;
                }
            }

            // Use IOrderMenuService to check if dish is available
            var isEnabled = _orderMenuService.IsDishAvailable(dishVo.dishCurrencyId);
            if (toggle != null)
            {
                // SetValueWithoutNotify takes the starting state from the service without firing
                // the callback registered next, so building the list never calls AddDish or
                // RemoveDish; only user changes reach OnDishToggleChanged.
                toggle.SetValueWithoutNotify(isEnabled);
                // The lambda captures this row's dish, so each toggle reports its own currency id.
                toggle.RegisterValueChangedCallback(evt => OnDishToggleChanged(dishVo.dishCurrencyId, evt.newValue));
            }

            _dishesContainer.Add(item);
        }

        #endregion

        #region User Input Handling

        private void OnDishToggleChanged(Uid currencyId, bool isEnabled)
        {
            // When dish is enabled, it can appear in orders. When disabled, it won't appear.
            // Use IOrderMenuService to handle this
            if (isEnabled)
            {
                _orderMenuService.AddDish(currencyId);
            }
            else
            {
                _orderMenuService.RemoveDish(currencyId);
            }
        }


        private void OnCloseClicked()
        {
            Hide();
        }

        #endregion

        #region Visibility Management

        /// <summary>
        /// The display is set and the rows are rebuilt on every call, even when the menu is already
        /// open, so availability is read from the service again each time; Opened fires only on the
        /// hidden-to-shown change.
        /// </summary>
        public void Show()
        {
            if (_root != null)
            {
                _root.style.display = DisplayStyle.Flex;
                
                CreateItems();
                
                // Frees and shows the cursor so the toggles can be clicked; Hide sets it back to
                // locked and hidden.
                Cursor.visible = true;
                Cursor.lockState = CursorLockMode.None;
                
                if (!_isVisible)
                {
                    _isVisible = true;
                    Opened?.Invoke();
                }
            }
        }

        /// <summary>
        /// Closed is raised outside the root check, but _isVisible only becomes true after Show has
        /// run with a root. The first Hide from OrderMenuView.Start raises nothing, because the
        /// menu was never marked visible.
        /// </summary>
        public void Hide()
        {
            if (_root != null)
            {
                _root.style.display = DisplayStyle.None;
                
                Cursor.visible = false;
                Cursor.lockState = CursorLockMode.Locked;
            }

            if (_isVisible)
            {
                _isVisible = false;
                Closed?.Invoke();
            }
        }

        /// <summary>
        /// The choice depends on the root's inline display: any value other than None, including an
        /// unset style, counts as shown and leads to Hide.
        /// </summary>
        public void Toggle()
        {
            if (_root != null)
            {
                if (_root.style.display == DisplayStyle.None)
                {
                    Show();
                }
                else
                {
                    Hide();
                }
            }
        }

        /// <summary>
        /// Reads the inline display rather than _isVisible, so it is true only after Show has set
        /// Flex.
        /// </summary>
        public bool IsOpen()
        {
            return _root != null && _root.style.display == DisplayStyle.Flex;
        }

        /// <summary>
        /// A missing or null cache entry triggers a fresh copy, and elements that share a sprite
        /// share one texture; if the copy fails, the element is left without a background.
        /// </summary>
        private void SetSpriteAsBackground(VisualElement element, Sprite sprite)
        {
            if (sprite == null || element == null)
            {
                return;
            }

            if (!_spriteTextureCache.TryGetValue(sprite, out var cachedTexture) || cachedTexture == null)
            {
                cachedTexture = CreateTextureFromSprite(sprite);
                _spriteTextureCache[sprite] = cachedTexture;
            }

            if (cachedTexture == null)
            {
                return;
            }

            element.style.backgroundImage = new StyleBackground(cachedTexture);
        }

        /// <summary>
        /// Returns an RGBA32 texture holding only the sprite's rect: a 32x32 sprite at (64,0) in an
        /// atlas gives a 32x32 texture of just that region. A rect that rounds to zero width or
        /// height returns null.
        /// </summary>
        private static Texture2D CreateTextureFromSprite(Sprite sprite)
        {
            Texture2D sourceTexture = sprite.texture;
            Rect textureRect = sprite.rect;
            int spriteWidth = Mathf.RoundToInt(textureRect.width);
            int spriteHeight = Mathf.RoundToInt(textureRect.height);

            if (spriteWidth <= 0 || spriteHeight <= 0)
            {
                return null;
            }

            Texture2D result;
            // GetPixels cannot read an unreadable texture, so this path goes through the GPU: the
            // whole source is blitted into a temporary render texture, the sprite rect is copied
            // into a second one of sprite size, and ReadPixels pulls that into the new texture.
            if (!sourceTexture.isReadable)
            {
                var rt = RenderTexture.GetTemporary(spriteWidth, spriteHeight, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
                // ReadPixels reads from whichever render texture is active, so the current one is
                // saved here and restored afterwards.
                var previousRT = RenderTexture.active;

                RenderTexture sourceRT = RenderTexture.GetTemporary(sourceTexture.width, sourceTexture.height, 0, RenderTextureFormat.Default, RenderTextureReadWrite.Linear);
                Graphics.Blit(sourceTexture, sourceRT);

                Graphics.CopyTexture(sourceRT, 0, 0, (int)textureRect.x, (int)textureRect.y, spriteWidth, spriteHeight, rt, 0, 0, 0, 0);

                RenderTexture.active = rt;
                result = new Texture2D(spriteWidth, spriteHeight, TextureFormat.RGBA32, false);
                result.ReadPixels(new Rect(0, 0, spriteWidth, spriteHeight), 0, 0);
                result.Apply();

                RenderTexture.active = previousRT;
                // Both temporaries go back to the pool once the pixels have been applied.
                RenderTexture.ReleaseTemporary(rt);
                RenderTexture.ReleaseTemporary(sourceRT);
            }
            else
            {
                result = new Texture2D(spriteWidth, spriteHeight, TextureFormat.RGBA32, false);
                // A readable texture lets the rect be copied directly on the CPU.
                var pixels = sourceTexture.GetPixels(
                    (int)textureRect.x,
                    (int)textureRect.y,
                    spriteWidth,
                    spriteHeight
                );
                result.SetPixels(pixels);
                result.Apply();
            }

            // Clamp stops bilinear sampling from wrapping pixels from the opposite edge when the
            // texture is scaled as a background.
            result.wrapMode = TextureWrapMode.Clamp;
            result.filterMode = FilterMode.Bilinear;
            return result;
        }

        #endregion
    }
}
