/*
 * Dish content asset pairing a prefab with its config entry, attached during preload.
 */
namespace Db.DishMenu.Impls;

using UnityEngine;

[CreateAssetMenu(menuName = "Content/DishData", fileName = "DishData")]
public class DishData : ScriptableObject
{
    public GameObject prefab;
    public DishVo vo;
}
