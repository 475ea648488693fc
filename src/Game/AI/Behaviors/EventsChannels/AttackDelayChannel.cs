/*
 * Event channel with no payload. Graphs send through the blackboard overload and code sends
 * through the parameterless one; both raise the same event, which runs every handler that
 * CreateEventHandler built and RegisterListener added.
 */
using System;
using Unity.Behavior;
using Unity.Properties;

namespace Game.AI.Behaviors.EventsChannels
{
  [Serializable, GeneratePropertyBag]
  [EventChannelDescription(name: "AttackDelayChannel", message: "Start attack delay", category: "Events", id: "6063939bc213087f0c7cf693bda9e5a9")]
  public class AttackDelayChannel : EventChannelBase
  {
    public delegate void AttackDelayChannelEventHandler();

    public event AttackDelayChannelEventHandler Event;

    public void SendEventMessage()
    {
      Event?.Invoke();
    }

    /// <summary>
    /// The message data is ignored, so an empty or null array still raises the event.
    /// </summary>
    public override void SendEventMessage(BlackboardVariable[] messageData)
    {
      Event?.Invoke();
    }

    public override Delegate CreateEventHandler(BlackboardVariable[] vars, System.Action callback)
    {
      AttackDelayChannelEventHandler del = () =>
      {
        callback();
      };
      return del;
    }

    public override void RegisterListener(Delegate del)
    {
      // A delegate of any other type casts to null, and adding null to an event leaves it
      // unchanged.
      Event += del as AttackDelayChannelEventHandler;
    }

    public override void UnregisterListener(Delegate del)
    {
      Event -= del as AttackDelayChannelEventHandler;
    }
  }
}
