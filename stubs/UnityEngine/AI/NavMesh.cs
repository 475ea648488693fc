// Stand-in for UnityEngine.AI's NavMesh, NavMeshHit, NavMeshPath and their enums (UnityEngine.AIModule):
// there is no baked mesh, so everywhere is walkable: sampling returns the point itself and a path is
// the straight segment.
using System;

namespace UnityEngine.AI;

public enum NavMeshPathStatus { PathComplete, PathPartial, PathInvalid }

public struct NavMeshHit
{
    public Vector3 position { get; set; }
    public Vector3 normal { get; set; }
    public int mask { get; set; }
    public bool hit { get; set; }
}

public sealed class NavMeshPath
{
    public Vector3[] corners { get; internal set; } = Array.Empty<Vector3>();
    public NavMeshPathStatus status { get; internal set; } = NavMeshPathStatus.PathInvalid;

    internal void SetStraight(Vector3 from, Vector3 to)
    {
        corners = new[] { from, to };
        status = NavMeshPathStatus.PathComplete;
    }
}

public static class NavMesh
{
    public const int AllAreas = -1;

    public static bool SamplePosition(Vector3 sourcePosition, out NavMeshHit hit, float maxDistance, int areaMask)
    {
        hit = new NavMeshHit { position = sourcePosition, normal = Vector3.up, mask = 1, hit = true };
        return true;
    }

    public static bool FindClosestEdge(Vector3 sourcePosition, out NavMeshHit hit, int areaMask) =>
        SamplePosition(sourcePosition, out hit, 0f, areaMask);

    public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
    {
        path.SetStraight(sourcePosition, targetPosition);
        return true;
    }
}
