/*
 * Holds a local box for a placeable object and turns it into a world-space oriented box for any
 * position and yaw; the placement system uses that box for ground snapping, zone tests and blocker
 * overlap. The object also carries two ids: a serialized persistent id that marks objects placed
 * in the scene from the start, and a runtime id assigned when placement spawns the object or a
 * save restores it. RequestRemove only raises RemoveRequested, and its subscribers decide what
 * happens.
 */
using System;
using UnityEngine;

namespace Game.Placeables
{
    /// <summary>
    /// Компонент на префабе размещаемого объекта.
    /// Описывает габарит объекта (бокс, в локальных координатах корня) —
    /// по нему PlaceablePlacementSystem считает, не пересекается ли новый
    /// объект с уже поставленными предметами.
    /// Если PersistentId заполнен — объект изначально лежит в сцене,
    /// и его удаление запоминается между сессиями.
    /// </summary>
    public sealed class PlaceableView : MonoBehaviour
    {
        [SerializeField] private Vector3 boxCenterLocal = Vector3.zero;
        [SerializeField] private Vector3 boxSizeLocal = Vector3.one;
        [SerializeField] private string persistentId;

        private string _runtimeInstanceId;

        public event Action<PlaceableView> RemoveRequested;

        public Vector3 BoxCenterLocal => boxCenterLocal;
        public Vector3 BoxSizeLocal => boxSizeLocal;
        public string PersistentId => persistentId;
        public bool IsScenePlaced => !string.IsNullOrEmpty(persistentId);
        public string RuntimeInstanceId => _runtimeInstanceId;

        public void RequestRemove()
        {
            RemoveRequested?.Invoke(this);
        }

        public void SetRuntimeInstanceId(string instanceId)
        {
            _runtimeInstanceId = instanceId;
        }

        [ContextMenu("UID/Generate PersistentId (GUID)")]
        private void Editor_GeneratePersistentId()
        {
        }

        /// <summary>
        /// Uses this transform's lossy scale but the given position and rotation, so it can
        /// describe the box before the object is moved there. Example: local centre (1, 0, 0), size
        /// (2, 2, 2), scale 1, yaw 90 degrees: the rotation turns the offset to (0, 0, -1), so the
        /// centre is position + (0, 0, -1) and the half extents are (1, 1, 1), applied in the
        /// rotated frame.
        /// </summary>
        public void GetWorldBox(Vector3 position, Quaternion rotation, out Vector3 center, out Vector3 halfExtents)
        {
            Vector3 lossy = transform.lossyScale;
            Vector3 scaledCenterLocal = Vector3.Scale(boxCenterLocal, lossy);
            center = position + rotation * scaledCenterLocal;
            halfExtents = Vector3.Scale(boxSizeLocal * 0.5f, lossy);
        }

        private void OnDrawGizmosSelected()
        {
            Gizmos.color = Color.cyan;
            Vector3 lossy = transform.lossyScale;
            Vector3 center = transform.position + transform.rotation * Vector3.Scale(boxCenterLocal, lossy);
            Vector3 size = Vector3.Scale(boxSizeLocal, lossy);
            Gizmos.matrix = Matrix4x4.TRS(center, transform.rotation, Vector3.one);
            Gizmos.DrawWireCube(Vector3.zero, size);
        }
    }
}
