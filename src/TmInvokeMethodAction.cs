/*
 * Behavior-graph action that turns a boolean blackboard flag into one of two notifications on a
 * VisitorView. It finishes in the same tick, so it never returns Running.
 */
using System;
using Game.Characters.Visitors;
using Unity.Behavior;
using UnityEngine;
using Action = Unity.Behavior.Action;
using Unity.Properties;

[Serializable, GeneratePropertyBag]
[NodeDescription(name: "Invoke need Method", 
    story: "Send Visitor state [State] signal from: [VisitorView]", 
    category: "Action", 
    id: "311a63e71281738652db48a0cd4d04e6")]
public class TmInvokeMethodAction : Action
{
    [SerializeReference] public BlackboardVariable<VisitorView> VisitorView;
    [SerializeReference] public BlackboardVariable<bool> State;

    protected override Status OnStart()
    {
        // An unassigned view fails the node without sending either notification.
        if (VisitorView.Value == null)
        {
            return Status.Failure;
        }

        // True sends the arrival notification and false sends the leaving one.
        if (State.Value)
        {
            VisitorView.Value.NotifyArrivedAtStation();
        }
        else
        {
            VisitorView.Value.NotifyLeavedAtStation();
        }

        return Status.Success;
    }
}
