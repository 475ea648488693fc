/*
 * Marks a scene position and rotation that other code reads through GetPosition and GetRotation.
 * In the editor it always draws a wire sphere in the chosen colour, and it adds a solid yellow
 * sphere when selected; each can also draw an optional forward line.
 */
using UnityEngine;

namespace Game.AI
{
  public class ShelterPoint : MonoBehaviour
  {
    [SerializeField] private Color _gizmoColor = Color.red;
    [SerializeField] private float _gizmoRadius = 0.5f;
    [Header("Визуализация")]
    [Tooltip("Показывать направление (forward)")]
    [SerializeField] private bool _showDirection = true;
    
    public Vector3 GetPosition() => transform.position;
    public Quaternion GetRotation() => transform.rotation;
    
    private void OnDrawGizmos()
    {
      Gizmos.color = _gizmoColor;
      Gizmos.DrawWireSphere(transform.position, _gizmoRadius);
      if (_showDirection)
      {
        // The line is twice the radius long, for example 1 unit with the default radius of 0.5.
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
