/*
 * Fear responses as a blackboard enum: fear, run away and hide.
 */
namespace Game.AI.Behaviors
{
    using Unity.Behavior;

    [BlackboardEnum]
    public enum FearState {
        Fear,
        RunAway,
        Hide
    }
}
