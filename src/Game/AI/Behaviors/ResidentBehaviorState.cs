/*
 * Top-level resident phases on the blackboard: enter, ordinary, threat response and death.
 */
namespace Game.AI.Behaviors
{
    using Unity.Behavior;

    [BlackboardEnum]
    public enum ResidentBehaviorState
    {
        Enter,
        Ordinary,
        ThreatResponse,
        Death,
    }
}
