// Stand-in for UnityEngine.AI.NavMeshAgent (UnityEngine.AIModule): after SetDestination it moves
// straight toward the destination at `speed` each frame (on the loop's update), stopping within
// stoppingDistance, and turns toward its heading at angularSpeed when updateRotation is set.
namespace UnityEngine.AI;

public class NavMeshAgent : Behaviour
{
    public float speed = 3.5f;
    public float angularSpeed = 120f;
    /// <summary>
    /// Never read: the agent moves at full speed at once and stops dead, where Unity's agent speeds
    /// up and brakes by this rate.
    /// </summary>
    public float acceleration = 8f;
    public float stoppingDistance;
    public bool updatePosition = true;
    public bool updateRotation = true;
    public int areaMask = NavMesh.AllAreas;

    private bool _hasPath;
    private bool _isStopped;
    private Vector3 _destination;
    private Vector3 _velocity;
    private Vector3 _desiredVelocity;

    public bool hasPath => _hasPath;
    /// <summary>
    /// Paths are set at once, so this is never pending; in Unity it can be true for frames after
    /// SetDestination.
    /// </summary>
    public bool pathPending => false;
    /// <summary>
    /// Any active, enabled agent counts, where Unity needs the agent bound to a NavMesh.
    /// </summary>
    public bool isOnNavMesh => isActiveAndEnabled;
    public float remainingDistance => _hasPath ? Vector3.Distance(transform.position, _destination) : 0f;

    public bool isStopped
    {
        get => _isStopped;
        set => _isStopped = value;
    }

    public Vector3 velocity
    {
        get => _velocity;
        set => _velocity = value;
    }

    public Vector3 destination
    {
        get => _hasPath ? _destination : transform.position;
        set => SetDestination(value);
    }

    public NavMeshPath path
    {
        get
        {
            var p = new NavMeshPath();
            if (_hasPath)
            {
                p.SetStraight(transform.position, _destination);
            }

            return p;
        }
        set => SetPath(value);
    }

    public bool SetDestination(Vector3 target)
    {
        if (!isOnNavMesh)
        {
            Debug.LogError("\"SetDestination\" can only be called on an active agent that has been placed on a NavMesh.");
            return false;
        }

        _destination = target;
        _hasPath = true;
        return true;
    }

    public bool SetPath(NavMeshPath newPath) =>
        newPath != null && newPath.corners.Length > 0 && SetDestination(newPath.corners[newPath.corners.Length - 1]);

    public bool CalculatePath(Vector3 targetPosition, NavMeshPath newPath) =>
        NavMesh.CalculatePath(transform.position, targetPosition, areaMask, newPath);

    public void ResetPath()
    {
        _hasPath = false;
        _velocity = Vector3.zero;
        _desiredVelocity = Vector3.zero;
    }

    public bool Warp(Vector3 newPosition)
    {
        transform.position = newPosition;
        ResetPath();
        return isOnNavMesh;
    }

    internal override void EngineAwake() => StepEachFrame();

    internal override void EngineStep()
    {
        Vector3 position = transform.position;
        Vector3 toTarget = _destination - position;
        float distance = toTarget.magnitude;
        float dt = Time.deltaTime;
        if (!_hasPath || distance <= Mathf.Max(stoppingDistance, 1e-4f))
        {
            _velocity = Vector3.zero;
            _desiredVelocity = Vector3.zero;
            return;
        }

        Vector3 direction = toTarget / distance;
        _desiredVelocity = direction * speed;
        if (_isStopped || dt <= 0f)
        {
            _velocity = Vector3.zero;
            return;
        }

        float step = Mathf.Min(speed * dt, distance);
        _velocity = direction * (step / dt);
        if (updatePosition)
        {
            transform.position = position + direction * step;
        }

        var flat = new Vector3(direction.x, 0f, direction.z);
        if (updateRotation && flat.sqrMagnitude > 1e-6f)
        {
            transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(flat), angularSpeed * dt);
        }
    }
}
