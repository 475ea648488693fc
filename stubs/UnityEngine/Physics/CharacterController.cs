// Stand-in for UnityEngine's CharacterController (UnityEngine.PhysicsModule): Move moves the
// transform and stands on the top of the highest non-trigger collider under the capsule (grounded
// when the capsule's bottom reaches it); no other collision.
using System;

namespace UnityEngine;

[Flags]
public enum CollisionFlags { None = 0, Below = 4 }

public class CharacterController : Collider
{
    public Vector3 center;
    public float radius = 0.5f;
    public float height = 2f;

    public bool isGrounded { get; private set; }
    public Vector3 velocity { get; private set; }
    public CollisionFlags collisionFlags { get; private set; }

    public override Bounds bounds
    {
        get
        {
            WorldCapsule(transform, center, radius, height, 1, out Vector3 p0, out Vector3 p1, out float r);
            return CapsuleBounds(p0, p1, r);
        }
    }

    public override Vector3 ClosestPoint(Vector3 position)
    {
        WorldCapsule(transform, center, radius, height, 1, out Vector3 p0, out Vector3 p1, out float r);
        return ClosestOnCapsule(p0, p1, r, position);
    }

    public CollisionFlags Move(Vector3 motion)
    {
        if (!enabled || gameObject == null || !gameObject.activeInHierarchy)
        {
            Debug.LogWarning("CharacterController.Move called on inactive controller");
            return CollisionFlags.None;
        }

        Vector3 start = transform.position;
        float startBottom = bounds.min.y;
        transform.position = start + motion;
        float bottom = bounds.min.y;
        collisionFlags = CollisionFlags.None;
        isGrounded = TryFindGround(startBottom, out float ground) && bottom <= ground + 1e-4f;
        if (isGrounded)
        {
            transform.position += Vector3.up * (ground - bottom);
            collisionFlags = CollisionFlags.Below;
        }

        float dt = Time.deltaTime;
        velocity = dt > 0f ? (transform.position - start) / dt : Vector3.zero;
        return collisionFlags;
    }

    /// <summary>
    /// The top of the highest non-trigger collider straight under the capsule, no higher than a
    /// little above where its bottom stood before the move.
    /// </summary>
    private bool TryFindGround(float startBottom, out float ground)
    {
        const float skin = 0.05f;
        Vector3 origin = new(transform.position.x, startBottom + skin, transform.position.z);
        foreach (RaycastHit hit in Physics.RaycastAll(origin, Vector3.down, Mathf.Infinity, Physics.AllLayers, QueryTriggerInteraction.Ignore))
        {
            if (hit.collider != this)
            {
                ground = hit.point.y;
                return true;
            }
        }

        ground = 0f;
        return false;
    }
}
