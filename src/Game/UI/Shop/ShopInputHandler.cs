/*
 * Checks Escape each tick and hides the shop only if it is open. This handler has no key that
 * opens the shop.
 */
using Game.UI.Shop;
using UnityEngine;
using Zenject;

namespace Game.UI.Shop
{
    public class ShopInputHandler : ITickable
    {
        private readonly ShopController _shopController;

        public ShopInputHandler(ShopController shopController)
        {
            _shopController = shopController;
        }

        public void Tick()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                if (_shopController.IsOpen())
                {
                    _shopController.Hide();
                }
            }
        }
    }
}
