// Stand-in for Unity.Behavior's EventChannelBase (com.unity.behavior): an asset that graphs send messages
// through and wait on.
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
}
