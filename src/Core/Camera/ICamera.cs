/*
 * Camera contracts for Unity. ICamera exposes the camera, its transform and screen/world point
 * conversion. ISceneCamera adds a settable size and 2D position, a shake transform, translation
 * and a stream of size values.
 */
using UnityEngine;

namespace Core.Camera
{
    public interface ICamera
    {
        public bool HasCamera { get; }
        Transform Transform { get; }
        UnityEngine.Camera Camera { get; }

        Vector3 ScreenToWorldPoint(Vector3 screenPosition);
        Vector3 WorldToScreenPoint(Vector3 worldPosition);
    }

    public interface ISceneCamera : ICamera
    {
        public float Size { get; set; }
        public Vector2 Position { get; set; }
        /// <summary>
        /// Redeclared with new, so code holding an ISceneCamera uses this member rather than the
        /// inherited one.
        /// </summary>
        new Transform Transform { get; }
        public Transform ShakeTransform { get; }

        void Translate(Vector2 translation);

        System.IObservable<float> OnSize();
    }
}
