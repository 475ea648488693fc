/*
 * Marks a scene point with a serialized EWaypointType and exposes that type, its position and its
 * rotation. For editing, it draws a blue wire sphere by default, plus a solid yellow sphere with a
 * cyan forward line when selected.
 */
using UnityEngine;

namespace Game.AI
{
  public class Waypoint : MonoBehaviour
  {
    [SerializeField] private EWaypointType waypointType;
    [SerializeField] private Color _gizmoColor = Color.blue;
    [SerializeField] private float _gizmoRadius = 0.5f;
    [Header("Визуализация")]
    [Tooltip("Показывать направление движения (forward)")]
    [SerializeField] private bool _showDirection = true;
    
    public EWaypointType WaypointType => waypointType;
    
    public Vector3 GetPosition() => transform.position;
    public Quaternion GetRotation() => transform.rotation;
    
    private void OnDrawGizmos()
    {
      Gizmos.color = _gizmoColor;
      Gizmos.DrawWireSphere(transform.position, _gizmoRadius);
      if (_showDirection)
      {
        // The line goes from the centre to 2 × radius along transform.forward, for example 0.5 × 2
        // = 1 unit by default.
        Gizmos.DrawLine(transform.position, transform.position + transform.forward * _gizmoRadius * 2f);
      }
    }
    
    private void OnDrawGizmosSelected()
    {
      Gizmos.color = Color.yellow;
      Gizmos.DrawSphere(transform.position, _gizmoRadius);
      if (_showDirection)
      {
        Gizmos.color = Color.cyan;
        Gizmos.DrawLine(transform.position, transform.position + transform.forward * _gizmoRadius * 2f);
      }
    }
  }
}
