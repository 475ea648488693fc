/*
 * Gathers the scene references, the config sections and the mutable per-frame state that every
 * first-person command shares, so the commands talk through one object instead of to each other.
 * The public constructor captures rest values (controller height and center, joint position, walk
 * speed) and seeds the look angles and sprint counters, so it must run before any command. The
 * private parameterless constructor prevents creating an instance without these references.
 */
using UnityEngine;

namespace Core.FPC.Data
{
    public sealed class FpcDataHelper
    {
        public UnityEngine.Camera PlayerCamera { get; set; }
        public CharacterController Controller { get; set; }
        public Vector3 OriginalScale { get; set; }
        public Transform Transform { get; set; }

        /// <summary>
        /// The raw local input direction, set by the controller each frame before MoveCommand
        /// normalizes and scales it.
        /// </summary>
        public Vector3 TargetVelocity { get; set; }

        public float BaseWalkSpeed { get; private set; }

        public float OriginalControllerHeight { get; private set; }
        public Vector3 OriginalControllerCenter { get; private set; }

        /// <summary>
        /// Vertical speed carried across frames: a jump sets it, and MoveCommand adds gravity and
        /// holds it near the ground.
        /// </summary>
        public float VerticalVelocity { get; set; } = 0f;

        public Vector3 JointOriginalPos { get; set; }
        public Transform Joint { get; set; }

        public Vector3 LocalPlanarVelocity { get; set; }

        public Vector2 SmoothedMouseDelta { get; set; }
        
        private readonly FpcData _fpcData;

        /// <summary>
        /// These forward to the config asset, so writes made through them change the shared FpcData
        /// instance.
        /// </summary>
        public JumpData JumpData => _fpcData.jumpData;
        public MovementData MovementData => _fpcData.movementData;
        public SprintData SprintData => _fpcData.sprintData;
        public CrouchData CrouchData => _fpcData.crouchData;
        public HeadBobData HeadBobData => _fpcData.headBobData;
        public CameraData CameraData => _fpcData.cameraData;
        
        public bool IsWalking { get; set; }
        public  bool IsSprinting { get; set; }
        public bool IsGrounded { get; set; }
        public bool IsCrouched { get; set; }
        public bool IsSprintCooldown { get; set; }

        private FpcDataHelper() {}

        /// <summary>
        /// Maps an angle into -180..180 so Unity's 0..360 Euler angles can be clamped; 350 becomes
        /// -10 and 30 stays 30.
        /// </summary>
        private static float NormalizeAngle(float angle)
        {
            angle %= 360;
            
            if (angle > 180)
                angle -= 360;
            
            if (angle < -180)
                angle += 360;
            
            return angle;
        }
        
        public FpcDataHelper(
            FpcData config,
            CharacterController controller,
            Transform playerTransform,
            UnityEngine.Camera playerCamera,
            Transform headBobJoint
            )
        {
            _fpcData = config;
            PlayerCamera = playerCamera;
            // The camera is used right away, so playerCamera must be assigned.
            PlayerCamera.fieldOfView = _fpcData.cameraData.fov;
            Controller = controller;
            Transform = playerTransform;

            OriginalScale = Transform.localScale;

            Joint = headBobJoint;
            JointOriginalPos = Joint.localPosition;
            
            BaseWalkSpeed = _fpcData.movementData.walkSpeed;
            
            OriginalControllerHeight = controller.height;
            OriginalControllerCenter = controller.center;
            
            // Starting from the current transforms keeps the first look frame from snapping; pitch
            // is normalized first because localEulerAngles.x reports -10 as 350.
            _fpcData.cameraData.yaw = Transform.localEulerAngles.y;
            _fpcData.cameraData.pitch = Mathf.Clamp(NormalizeAngle(PlayerCamera.transform.localEulerAngles.x), -_fpcData.cameraData.maxLookAngle, _fpcData.cameraData.maxLookAngle);

            _fpcData.sprintData.sprintRemaining = _fpcData.sprintData.sprintDuration;
            _fpcData.sprintData.sprintCooldownReset = _fpcData.sprintData.sprintCooldown;
            _fpcData.sprintData.sprintCooldownRemaining = 0f;

            SmoothedMouseDelta = Vector2.zero;
            LocalPlanarVelocity = Vector3.zero;
        }
    }
}
