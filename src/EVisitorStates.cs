/*
 * The same visitor phases as EVisitorState, with WaitingOrder between order station and eating.
 */
using Unity.Behavior;

[BlackboardEnum]
public enum EVisitorStates
{
    GoToTavern,
    GoToOrderStation,
    WaitingOrder,
    Eating,
    Paying,
    GoToExit
}
