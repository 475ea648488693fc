/*
 * Immutable value describing one placement: the currency id, an instance id string, the world
 * position and the yaw angle in degrees.
 */
using Game.Core.Uids;
using UnityEngine;

namespace Game.Placeables.Signals
{
    public readonly struct PlaceablePlacedSignal
    {
        public Uid CurrencyId { get; }
        public string InstanceId { get; }
        public Vector3 Position { get; }
        public float YawDeg { get; }

        public PlaceablePlacedSignal(Uid currencyId, string instanceId, Vector3 position, float yawDeg)
        {
            CurrencyId = currencyId;
            InstanceId = instanceId;
            Position = position;
            YawDeg = yawDeg;
        }
    }
}
