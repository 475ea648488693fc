// Stand-in for UnityEngine's Rigidbody and its enums (UnityEngine.PhysicsModule): keeps the values
// set on it; no simulation. MovePosition/MoveRotation and position/rotation move the transform at once.

namespace UnityEngine;

public enum CollisionDetectionMode { Discrete, Continuous }

public class Rigidbody : Component
{
    public bool isKinematic;
    public Vector3 linearVelocity;
    public Vector3 angularVelocity;
    public CollisionDetectionMode collisionDetectionMode;

    public Vector3 position
    {
        get => transform.position;
        set => transform.position = value;
    }

    public void MovePosition(Vector3 position) => transform.position = position;
    public void MoveRotation(Quaternion rot) => transform.rotation = rot;
}
