/*
 * Adds combat settings to the shared resident fields for the warrior asset.
 */
using Game.AI.Residents.SO;
using UnityEngine;

namespace Db.AI.Residents.Impls
{
    /// <summary>
    /// WarriorController writes these to the warrior graph's blackboard.
    /// </summary>
    [CreateAssetMenu(menuName = SOPath.AI + "WarriorData", fileName = "WarriorData")]
    public class WarriorData : AResidentAIData
    {
        [Header("Combat")]
        public bool isEscort;
        public float meleeAttackDistance = 1.5f;
        public float rangeAttackDistance = 10f;
        public float meleeAttackDelaySeconds = 1f;
        /// <summary>
        /// Defaults to 15, beyond the 10 of rangeAttackDistance and the inherited 10
        /// detectionRadius.
        /// </summary>
        public float breakawayDistance = 15f;
        public float pointInspectionSeconds = 2f;
    }
}
