/*
 * Blackboard enum for villager idle, patrol, run-away and hide states.
 */
using Unity.Behavior;

[BlackboardEnum]
public enum TmVillagerState
{
    Idle,
    Patrol,
    RunAway,
    Hide,
}
