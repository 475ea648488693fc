/*
 * Static physics queries for weapon targeting: a cone test that keeps sphere-overlap colliders
 * whose object position lies within half the given angle of forward, and a ray query that returns
 * the nearest of the hits a non-allocating cast writes into one shared buffer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Game.Weapons.Utils
{
    public static class TargetingUtils
    {
        /// <summary>
        /// Shared by every RaycastFirst call; at most eight hits are stored, and the nearest is
        /// picked only among those.
        /// </summary>
        private static readonly RaycastHit[] RayHits = new RaycastHit[8];

        /// <summary>
        /// Lazy iterator: the overlap runs when enumeration starts. A GameObject with several
        /// colliders in range is yielded once per collider. Example: angleDeg 90 gives halfAngle
        /// 45, so an object 60° off forward is skipped.
        /// </summary>
        public static IEnumerable<GameObject> ConeCast(Vector3 origin, Vector3 forward, float range, float angleDeg,
            LayerMask mask)
        {
            Collider[] colliders = Physics.OverlapSphere(origin, range, mask);
            float halfAngle = angleDeg * 0.5f;

            for (int i = 0; i < colliders.Length; i++)
            {
                GameObject go = colliders[i].gameObject;
                Vector3 to = go.transform.position - origin;
                float len = to.magnitude;

                // An object sitting on the origin has no direction and is skipped rather than
                // divided by zero.
                if (len <= 0.001f)
                {
                    continue;
                }

                Vector3 dir = to / len;
                if (Vector3.Angle(forward, dir) <= halfAngle)
                {
                    yield return go;
                }
            }
        }

        public static bool RaycastFirst(Vector3 origin, Vector3 direction, float range, LayerMask mask,
            out RaycastHit hit)
        {
            int hits = Physics.RaycastNonAlloc(origin, direction, RayHits, range, mask);

            if (hits <= 0)
            {
                hit = default;
                return false;
            }

            int nearest = 0;
            float nearestDistance = RayHits[0].distance;

            for (int i = 1; i < hits; i++)
            {
                if (RayHits[i].distance < nearestDistance)
                {
                    nearestDistance = RayHits[i].distance;
                    nearest = i;
                }
            }

            hit = RayHits[nearest];
            return true;
        }
    }
}
