/*
 * Polls the keyboard every frame: O toggles the order menu through OrderMenuController.Toggle, and
 * Escape hides it only while IsOpen reports it as shown.
 */
using UnityEngine;
using Zenject;

namespace Game.UI.OrderMenu
{
    public class OrderMenuInputHandler : ITickable
    {
        private readonly OrderMenuController _orderMenuController;

        public OrderMenuInputHandler(OrderMenuController orderMenuController)
        {
            _orderMenuController = orderMenuController;
        }

        public void Tick()
        {
            if (Input.GetKeyDown(KeyCode.O))
            {
                ToggleOrderMenu();
            }

            if (Input.GetKeyDown(KeyCode.Escape) && _orderMenuController.IsOpen())
            {
                _orderMenuController.Hide();
            }
        }

        private void ToggleOrderMenu()
        {
            _orderMenuController.Toggle();
        }
    }
}
