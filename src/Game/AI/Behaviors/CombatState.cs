/*
 * Combat modes exposed to Unity Behavior blackboards: idle, chase, attack and defend.
 */
namespace Game.AI.Behaviors
{
    using Unity.Behavior;

    [BlackboardEnum]
    public enum CombatState
    {
        Idle,
        Chase,
        Attack,
        Defend
    }
}
