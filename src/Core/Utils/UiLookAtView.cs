/*
 * Keeps a UI element turned toward a camera. Awake caches the object's own transform, and Start
 * picks the camera (the assigned one, otherwise Camera.main) and caches its transform. LateUpdate
 * then rebuilds the rotation from the direction to that camera: either only yaw changes, or each
 * Euler angle changes unless its lock flag keeps the current value.
 */
using UnityEngine;

namespace Core.Utils
{
    /// <summary>
    /// Поворачивает элемент интерфейса так, чтобы он всегда смотрел на камеру.
    /// Может вращать только по горизонтали или заблокировать отдельные оси по желанию.
    /// </summary>
    public class UiLookAtView : MonoBehaviour
    {
        [Header("Настройки")]
        [SerializeField]
        private UnityEngine.Camera targetCamera;

        [Header("Блокировка осей (используется только если rotateOnlyYAxis = false)")]
        [SerializeField]
        private bool lockXAxis;

        [SerializeField]
        private bool lockYAxis;

        [SerializeField]
        private bool lockZAxis;

        private Transform _cameraTransform;
        private Transform _transform;
        /// <summary>
        /// When true, only yaw follows the camera and the three lock flags are ignored.
        /// </summary>
        [SerializeField] private bool rotateOnlyYAxis = true;


        private void Awake()
        {
            _transform = transform;
        }


        private void Start()
        {
            if (targetCamera == null)
            {
                targetCamera = UnityEngine.Camera.main;
            }

            // Start runs once, so if no camera is found here the cached transform stays null and
            // LateUpdate never rotates the object.
            if (targetCamera != null)
            {
                _cameraTransform = targetCamera.transform;
            }
            else
            {
                Debug.LogWarning($"[UiLookAtView] Камера не найдена на объекте {gameObject.name}.");
            }
        }


        /// <summary>
        /// Runs after every Update call, so a camera moved this frame is already at its new
        /// position.
        /// </summary>
        private void LateUpdate()
        {
            if (_cameraTransform == null)
            {
                return;
            }

            Vector3 directionToCamera = _cameraTransform.position - _transform.position;

            // A squared length under 0.0001 means the camera is closer than 0.01 units, too short
            // a direction to aim at, so the rotation is left unchanged.
            if (directionToCamera.sqrMagnitude < 0.0001f)
            {
                return;
            }

            Vector3 finalEulerAngles;

            if (rotateOnlyYAxis)
            {
                // Dropping the vertical part leaves only yaw; a camera straight above or below
                // gives a zero vector, which the next check skips.
                directionToCamera.y = 0f;

                if (directionToCamera.sqrMagnitude < 0.0001f)
                {
                    return;
                }

                Quaternion desiredRotation = Quaternion.LookRotation(directionToCamera);
                Vector3 desiredEuler = desiredRotation.eulerAngles;
                Vector3 currentEuler = _transform.eulerAngles;

                finalEulerAngles = new Vector3(currentEuler.x, desiredEuler.y, currentEuler.z);
            }
            else
            {
                Quaternion desiredRotation = Quaternion.LookRotation(directionToCamera);
                Vector3 currentEuler = _transform.eulerAngles;
                Vector3 desiredEuler = desiredRotation.eulerAngles;

                // A locked axis keeps its current angle; for example, with lockXAxis the pitch
                // stays while yaw follows the camera.
                finalEulerAngles =
                    new Vector3(
                        lockXAxis ? currentEuler.x : desiredEuler.x,
                        lockYAxis ? currentEuler.y : desiredEuler.y,
                        lockZAxis ? currentEuler.z : desiredEuler.z
                    );
            }

            _transform.rotation = Quaternion.Euler(finalEulerAngles);
        }
    }
}
