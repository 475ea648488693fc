/*
 * Blackboard enum that chooses static, sequential or random movement.
 */
namespace Game.AI.Behaviors
{
    using Unity.Behavior;

    [BlackboardEnum]
    public enum MovementStyleType
    {
        Static,
        Sequential,
        Random
    }
}
