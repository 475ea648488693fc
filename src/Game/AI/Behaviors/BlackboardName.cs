/*
 * Constant string keys for blackboard variables in resident AI: identity, registry, navigation
 * agent, settings, animator, and combat, escort and inspection parameters.
 */
namespace Game.AI.Behaviors
{
    public static class BlackboardName
    {
        /// <summary>
        /// The stored key is just "Id", not the field name.
        /// </summary>
        public const string ResidentsId = "Id";
        public const string ResidentsRegistry = "ResidentsRegistry";
        public const string ResidentNavMeshAgent = "NavMeshAgent";
        public const string ResidentSettings = "Settings";
        public const string ResidentAnimator = "ResidentAnimator";
        public const string MeleeAttackDistance = "MeleeAttackDistance";
        public const string MeleeAttackDelay = "MeleeAttackDelay";
        public const string RangeAttackDistance = "RangeAttackDistance";
        public const string BreakawayDistance = "BreakawayDistance";
        public const string IsEscort = "IsEscort";
        /// <summary>
        /// Key for the time spent inspecting a point; the name suggests seconds.
        /// </summary>
        public const string PointInspectionSec = "PointInspectionSec";
    }
}
