using Zenject;
using UnityEngine;

namespace Game.UI.Inventory
{
    public class InventoryInputHandler: ITickable
    {
        private readonly InventoryController _inventoryController;

        public InventoryInputHandler(InventoryController inventoryController)
        {
            _inventoryController = inventoryController;
        }

        public void Tick()
        {
            if (Input.GetKeyDown(KeyCode.I))
            {
                ToggleInventory();
            }
            
            if (Input.GetKeyDown(KeyCode.Escape) && _inventoryController.IsOpen())
            {
                _inventoryController.Hide();
            }
        }

        private void ToggleInventory()
        {
            _inventoryController.Toggle();
        }
    }
}
