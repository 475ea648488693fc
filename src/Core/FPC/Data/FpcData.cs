/*
 * Holds the tunable first-person settings as one ScriptableObject asset, in serializable sections
 * plus crosshair options. Fields hidden from the Inspector hold runtime state that FpcDataHelper
 * and the commands write, so it lives on the asset instance and is shared by everything that
 * references it.
 */
using System;
using UnityEngine;

namespace Core.FPC.Data
{
    [CreateAssetMenu(menuName = "Databases/FpcData", fileName = "FpcData")]
    public sealed class FpcData : ScriptableObject
    {
        [Header("Camera Movement")]
        [SerializeField] public CameraData cameraData;
        [Header("Movement")]
        [SerializeField] public MovementData movementData;
        [Header("Sprint")]
        [SerializeField] public SprintData sprintData;
        [Header("Jump")]
        [SerializeField] public JumpData jumpData;
        [Header("Crouch")]
        [SerializeField] public CrouchData crouchData;
        [Header("Head Bob")]
        [SerializeField] public HeadBobData headBobData;
        
        [Header("Crosshair")]
        public bool lockCursor = true;
        public bool crosshair = true;
        public Sprite crosshairImage;
        public Color crosshairColor = Color.white;
    }

    [Serializable]
    public class SprintData
    {
        public bool enableSprint = true;
        public bool unlimitedSprint;
        public KeyCode sprintKey = KeyCode.LeftShift;
        public float sprintSpeed = 7f;
        public float sprintDuration = 5f;
        public float sprintCooldown = 0.5f;

        /// <summary>
        /// These are runtime counters; FpcDataHelper sets them from sprintDuration and
        /// sprintCooldown and zeroes the remaining cooldown when it is built.
        /// </summary>
        [HideInInspector]
        public float sprintCooldownReset;
        [HideInInspector]
        public float sprintRemaining;
        [HideInInspector]
        public float sprintCooldownRemaining;

        public SprintData()
        {
            if (!unlimitedSprint)
                return;

            sprintRemaining = sprintDuration;
            sprintCooldownReset = sprintCooldown;
        }
    }

    [Serializable]
    public class JumpData
    {
        public bool enableJump = true;
        public KeyCode jumpKey = KeyCode.Space;
        public float jumpPower;
    }

    [Serializable]
    public class CameraData
    {
        public bool cameraCanMove;
        /// <summary>
        /// Applied to the camera's field of view once, when FpcDataHelper is created.
        /// </summary>
        public float fov;
        public bool invertCamera = false;
        public float mouseSensitivity;
        /// <summary>
        /// The rate of exponential smoothing; zero or less turns it off, and higher values follow
        /// raw input faster.
        /// </summary>
        public float mouseSmoothing;
        public float maxLookAngle;
        
        /// <summary>
        /// Deadzone for mouse input. If the raw mouse delta is smaller than this value (per axis), it will be ignored.
        /// </summary>
        public float mouseDeadzone = 0.02f;

        /// <summary>
        /// The accumulated look angles in degrees, seeded from the player and camera transforms by
        /// FpcDataHelper.
        /// </summary>
        [HideInInspector] public float pitch;
        [HideInInspector] public float yaw;
    }

    [Serializable]
    public class CrouchData
    {
        public bool enableCrouch = true;
        public bool holdToCrouch = false;
        public KeyCode crouchKey = KeyCode.LeftControl;
        /// <summary>
        /// A fraction of the original controller height, so 0.5 halves it; results below 0.1 are
        /// raised to 0.1.
        /// </summary>
        public float crouchHeight;
        public float speedReduction;
    }

    [Serializable]
    public class MovementData
    {
        public bool playerCanMove = true;
        /// <summary>
        /// Copied once into FpcDataHelper.BaseWalkSpeed, so editing it during play does not change
        /// the speed.
        /// </summary>
        public float walkSpeed;
        public float maxVelocityChange;

        /// <summary>
        /// Acceleration speed (units per second^2). Controls how fast the player accelerates when increasing planar speed.
        /// </summary>
        public float acceleration = 25f;

        /// <summary>
        /// Deceleration speed (units per second^2). Controls how fast the player decelerates when reducing planar speed.
        /// </summary>
        public float deceleration = 35f;
    }

    [Serializable]
    public class HeadBobData
    {
        public bool enableHeadBob = true;
        public Vector3 bobAmount;
        public float bobSpeed;

        /// <summary>
        /// The bob phase in radians passed to Mathf.Sin; it is reset to zero whenever the player
        /// stops walking.
        /// </summary>
        [HideInInspector]
        public float timer = 0f;
        [HideInInspector]
        public Vector3 originalPos;
    }
}
