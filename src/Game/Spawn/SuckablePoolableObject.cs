/*
 * A pooled object that resets its required SuckableCapability for reuse. On spawn it records the
 * current transform as the initial one, and on despawn it resets the capability's state after the
 * base despawn logic runs.
 */
using Game.Weapons.Capabilities;
using UnityEngine;

namespace Game.Spawn
{
    [RequireComponent(typeof(SuckableCapability))]
    public class SuckablePoolableObject : PoolableObject
    {
        private SuckableCapability _suckableCapability;

        private void Awake()
        {
            _suckableCapability = GetComponent<SuckableCapability>();
        }

        public override void OnSpawn()
        {
            base.OnSpawn();
            _suckableCapability.UpdateInitialTransform();
        }
        
        public override void OnDespawn()
        {
            base.OnDespawn();
            _suckableCapability.ResetState();
        }
    }
}
