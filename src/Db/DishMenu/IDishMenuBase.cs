/*
 * Dish lookups by dish Uid, by the currency Uid a dish maps to, or by station.
 */
using Game.Core.Uids;

namespace Db.DishMenu
{
    
    public interface IDishMenuBase
    {
        DishVo GetDish(Uid id);
        DishVo GetDishByCurrencyId(Uid dishCurrencyId);
        DishVo[] GetDishesByStation(Uid stationId);
        DishVo[] GetAllDishes();
    }
}
