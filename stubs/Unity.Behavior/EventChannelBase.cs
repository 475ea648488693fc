// Stand-in for Unity.Behavior's EventChannelBase (com.unity.behavior): an asset that graphs send messages
// through and wait on. Stand-in only: SendEventMessageAction and WaitForEventNode, the built-in
// "Send Event Message" and "Wait for Event Message" nodes, for hosts that build graphs in code.
using System;
using UnityEngine;

namespace Unity.Behavior
{
    public abstract class EventChannelBase : ScriptableObject
    {
        public abstract void SendEventMessage(BlackboardVariable[] messageData);

        public abstract Delegate CreateEventHandler(BlackboardVariable[] vars, System.Action callback);

        public abstract void RegisterListener(Delegate del);

        public abstract void UnregisterListener(Delegate del);
    }

    /// <summary>Sends Message (variables linked by their Name) through Channel and succeeds.</summary>
    [Serializable]
    public class SendEventMessageAction : Action
    {
        public EventChannelBase Channel;
        public BlackboardVariable[] Message;

        public SendEventMessageAction(EventChannelBase channel, params BlackboardVariable[] message)
        {
            Channel = channel;
            Message = message;
        }

        protected override Status OnStart()
        {
            if (Channel == null)
            {
                return Status.Failure;
            }
            Channel.SendEventMessage(Message);
            return Status.Success;
        }
    }

    /// <summary>Waits for a message on Channel, writes it into Variables (linked by their Name), succeeds.</summary>
    [Serializable]
    public class WaitForEventNode : Action
    {
        public EventChannelBase Channel;
        public BlackboardVariable[] Variables;
        [NonSerialized] private Delegate _handler;
        [NonSerialized] private bool _received;

        public WaitForEventNode(EventChannelBase channel, params BlackboardVariable[] variables)
        {
            Channel = channel;
            Variables = variables;
        }

        protected override Status OnStart()
        {
            if (Channel == null)
            {
                return Status.Failure;
            }
            _received = false;
            _handler = Channel.CreateEventHandler(Variables, () => _received = true);
            Channel.RegisterListener(_handler);
            return Status.Running;
        }

        protected override Status OnUpdate() => _received ? Status.Success : Status.Running;

        protected override void OnEnd()
        {
            if (_handler != null)
            {
                Channel.UnregisterListener(_handler);
                _handler = null;
            }
        }
    }
}
