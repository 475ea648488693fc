/*
 * Identifies the windows tracked by IUiWindowStateService; Inventory is 0.
 */
namespace Game.UI
{
    public enum UiWindowId
    {
        Inventory,
        DishMenu,
        RecipeMenu,
        MeatRecycling,
    }
}
