/*
 * Reports whether any of eight windows is currently open: quest journal, inventory, order menu,
 * dish menu, recipe menu, dialog, shop or quit confirmation. It asks each injected controller in
 * turn.
 */
using Game.UI.DishMenu;
using Game.UI.Dialogs;
using Game.UI.Inventory;
using Game.UI.OrderMenu;
using Game.UI.Quests;
using Game.UI.Shop;

namespace Game.Services
{
    /// <summary>
    /// Реализация сервиса проверки блокирующих окон
    /// </summary>
    public sealed class UiBlockingWindowsService : IUiBlockingWindowsService
    {
        private readonly QuestJournalController _questJournalController;
        private readonly InventoryController _inventoryController;
        private readonly OrderMenuController _orderMenuController;
        private readonly DishMenuController _dishMenuController;
        private readonly RecipeMenuController _recipeMenuController;
        private readonly DialogController _dialogController;
        private readonly ShopController _shopController;
        /// <summary>
        /// The quit confirmation is held through an interface, unlike the seven concrete
        /// controllers above.
        /// </summary>
        private readonly IQuitConfirmWindow _quitConfirmWindow;

        /// <summary>
        /// None of the eight dependencies is checked for null here, so a missing one shows up as an
        /// exception on the first IsAnyBlockingWindowOpen call.
        /// </summary>
        public UiBlockingWindowsService(
            QuestJournalController questJournalController,
            InventoryController inventoryController,
            OrderMenuController orderMenuController,
            DishMenuController dishMenuController,
            RecipeMenuController recipeMenuController,
            DialogController dialogController,
            ShopController shopController,
            IQuitConfirmWindow quitConfirmWindow)
        {
            _questJournalController = questJournalController;
            _inventoryController = inventoryController;
            _orderMenuController = orderMenuController;
            _dishMenuController = dishMenuController;
            _recipeMenuController = recipeMenuController;
            _dialogController = dialogController;
            _shopController = shopController;
            _quitConfirmWindow = quitConfirmWindow;
        }

        /// <summary>
        /// Проверяет, открыто ли какое-либо блокирующее окно
        /// </summary>
        public bool IsAnyBlockingWindowOpen()
        {
            // Evaluation short-circuits in this order: the first open window ends the check, and
            // the controllers after it are not queried. A new blocking window needs a constructor
            // parameter, a field and a clause here.
            return _questJournalController.IsOpen()
                   || _inventoryController.IsOpen()
                   || _orderMenuController.IsOpen()
                   || _dishMenuController.IsOpen()
                   || _recipeMenuController.IsOpen()
                   || _dialogController.IsOpen()
                   || _shopController.IsOpen()
                   || _quitConfirmWindow.IsOpen();
        }
    }
}
