/*
 * Event channel that carries a VillagerState. Code calls the typed overload, and graphs call the
 * blackboard overload, which reads the value from the first message variable. Handlers from
 * CreateEventHandler copy the value into their first blackboard variable before invoking the
 * callback, so the graph reads the updated state.
 */
using System;
using Unity.Behavior;
using Unity.Properties;

namespace Game.AI.Behaviors.EventsChannels
{
  [Serializable, GeneratePropertyBag]
  [EventChannelDescription(name: "VillagerStateChannel", message: "Villager State to [value]", category: "Events", id: "2e3a054878e1662a5a93a9c3b8cc0901")]
  public class VillagerStateChannel : EventChannelBase
  {
    public delegate void VillagerStateChannelEventHandler(VillagerState value); 

    public event VillagerStateChannelEventHandler Event;

    public void SendEventMessage(VillagerState value)
    {
      Event?.Invoke(value);
    }

    public override void SendEventMessage(BlackboardVariable[] messageData)
    {
      // Needs at least one element of type BlackboardVariable<VillagerState>; otherwise the index
      // or the nullable-to-enum cast throws.
      VillagerState value = (VillagerState)(messageData[0] as BlackboardVariable<VillagerState>)?.Value;
      Event?.Invoke(value);
    }

    public override Delegate CreateEventHandler(BlackboardVariable[] vars, System.Action callback)
    {
      VillagerStateChannelEventHandler del = (value) =>
      {
        // A missing or mistyped variable only skips the write; the callback is still called.
        var var0 = vars[0] as BlackboardVariable<VillagerState>;
        if (var0 != null)
        {
          var0.Value = value;
        }
        callback();
      };
      return del;
    }

    public override void RegisterListener(Delegate del)
    {
      Event += del as VillagerStateChannelEventHandler;
    }

    public override void UnregisterListener(Delegate del)
    {
      Event -= del as VillagerStateChannelEventHandler;
    }
  }
}
