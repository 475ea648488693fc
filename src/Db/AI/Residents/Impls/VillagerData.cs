/*
 * Holds villager settings, using only the shared resident fields.
 */
using Game.AI.Residents.SO;
using UnityEngine;

namespace Db.AI.Residents.Impls
{
    [CreateAssetMenu(menuName = SOPath.AI + "VillagerData", fileName = "VillagerData")]
    public class VillagerData : AResidentAIData
    {
    }
}
