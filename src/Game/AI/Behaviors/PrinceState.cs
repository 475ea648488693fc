/*
 * Two-state blackboard enum for the prince: idle or walking.
 */
namespace Game.AI.Behaviors
{
    using Unity.Behavior;

    [BlackboardEnum]
    public enum PrinceState
    {
        Idle,
        Walking
    }
}
