// Stand-in for UnityEngine's CharacterController (UnityEngine.PhysicsModule): Move moves the
// transform and stands on the plane y = 0 (grounded when the capsule's bottom reaches it); no other
// collision.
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
        Vector3 target = start + motion;
        transform.position = target;
        float bottom = bounds.min.y;
        collisionFlags = CollisionFlags.None;
        isGrounded = bottom <= 1e-4f;
        if (isGrounded)
        {
            transform.position = new Vector3(target.x, target.y - MathF.Min(bottom, 0f), target.z);
            collisionFlags = CollisionFlags.Below;
        }

        float dt = Time.deltaTime;
        velocity = dt > 0f ? (transform.position - start) / dt : Vector3.zero;
        return collisionFlags;
    }
}
