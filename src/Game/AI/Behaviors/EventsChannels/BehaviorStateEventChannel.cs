/*
 * Event channel that passes a ResidentBehaviorState to its listeners. Either SendEventMessage
 * overload raises the event. Each handler made by CreateEventHandler first writes the received
 * value into the graph's first blackboard variable, then runs the callback, so the graph already
 * sees the new state when it reacts.
 */
using System;
using Unity.Behavior;
using Unity.Properties;

namespace Game.AI.Behaviors.EventsChannels
{
  [Serializable, GeneratePropertyBag]
  [EventChannelDescription(name: "BehaviorStateChannel", message: "Beh State to [value]", category: "Events", id: "4fd9f6e027e58bff2fbbe2718a3d5d73")]
  public class BehaviorStateEventChannel : EventChannelBase
  {
    public delegate void BehaviorStateEventChannelEventHandler(ResidentBehaviorState value);

    public event BehaviorStateEventChannelEventHandler Event; 

    public void SendEventMessage(ResidentBehaviorState value)
    {
      Event?.Invoke(value);
    }

    public override void SendEventMessage(BlackboardVariable[] messageData)
    {
      
      // Only the first element is read; an empty array throws, and a null or wrongly typed first
      // element gives a null nullable that throws InvalidOperationException when cast to the enum.
      ResidentBehaviorState value = (ResidentBehaviorState)(messageData[0] as BlackboardVariable<ResidentBehaviorState>)?.Value;
      Event?.Invoke(value);
    }

    public override Delegate CreateEventHandler(BlackboardVariable[] vars, System.Action callback)
    {
      BehaviorStateEventChannelEventHandler del = (value) =>
      {
        // The cast is repeated on every event; if vars[0] is not of this type the value is
        // dropped, but the callback still runs.
        var var0 = vars[0] as BlackboardVariable<ResidentBehaviorState>;
        if (var0 != null)
        {
          var0.Value = value;
        }
        callback();
      };
      return del;
    }

    public override void RegisterListener(Delegate unityAction)
    {
      Event += unityAction as BehaviorStateEventChannelEventHandler;
    }

    public override void UnregisterListener(Delegate unityAction)
    {
      Event -= unityAction as BehaviorStateEventChannelEventHandler;
    }
  }
}
