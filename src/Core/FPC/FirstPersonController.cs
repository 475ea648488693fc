/*
 * Runs the first-person player. Awake builds one FpcDataHelper and the command objects that share
 * it, and Update reads input and calls them in a fixed order each frame. Input is ignored and
 * footsteps fade out while the injected player is interacting or a blocking UI window is open. The
 * component also drives an FMOD footstep event from the controller's real velocity and reports
 * moving or idle to the player's state.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Core.FPC.Data;
using System;
using Core.FPC.Commands;
using Game.Audio;
using FMOD.Studio;
using FMODUnity;
using Game.Characters.Interfaces;
using Game.Services;
using UniRx;
using Zenject;

namespace Core.FPC
{
    [RequireComponent(typeof(CharacterController))]
    public sealed class FirstPersonController : MonoBehaviour, IFpc
    {
        [Header("FPC Settings")]
        [SerializeField] private FpcData fpcData;
        [SerializeField] private UnityEngine.Camera playerCamera;
        [SerializeField] private Transform headBobJoint;

        [Inject] private IPlayer _player;
        [Inject] private IUiBlockingWindowsService _uiBlockingWindowsService;
        
        private MoveCameraCommand _moveCameraCommand;
        private CrouchCommand _crouchCommand;
        private CheckGroundCommand _checkGroundCommand;
        private JumpCommand _jumpCommand;
        private HeadBobCommand _headBobCommand;
        private SprintCommand _sprintCommand;
        private MoveCommand _moveCommand;

        private FpcDataHelper _fpcDataHelper;

        public FpcDataHelper DataHelper => _fpcDataHelper;
        private Image _crosshairObject;

        /// <summary>
        /// The last state pushed by the player's CurrentState stream; Update checks it to pause
        /// control while interacting.
        /// </summary>
        private CharacterState _playerState;
        
        private CharacterController _controller;
        private const string MoveSpeedParameter = "MoveSpeed";
        /// <summary>
        /// Stays an invalid handle if no footstep event is set up, and each use checks isValid
        /// first.
        /// </summary>
        private EventInstance playerFootsteps;

        private void Awake()
        {
            _controller = GetComponent<CharacterController>();
            _crosshairObject = GetComponentInChildren<Image>();
            
            // The helper must exist before the commands, and JumpCommand gets this same
            // CrouchCommand instance so a jump can end a crouch through it.
            _fpcDataHelper = new FpcDataHelper(fpcData, _controller, transform, playerCamera, headBobJoint);
            _moveCameraCommand = new MoveCameraCommand(_fpcDataHelper);
            _crouchCommand = new CrouchCommand(_fpcDataHelper);
            _checkGroundCommand = new CheckGroundCommand(_fpcDataHelper);
            _jumpCommand = new JumpCommand(_fpcDataHelper, _crouchCommand);
            _headBobCommand = new HeadBobCommand(_fpcDataHelper);
            _sprintCommand = new SprintCommand(_fpcDataHelper);

            _moveCommand = new MoveCommand(_fpcDataHelper);

            // AddTo(this) ties the subscription to this component, so it is disposed when the
            // GameObject is destroyed.
            _player.CurrentState.Subscribe(x => _playerState = x).AddTo(this);
        }
        
        private void Start()
        {
            if (fpcData.lockCursor)
                Cursor.lockState = CursorLockMode.Locked;

            // initialize footsteps event instance
            InitializeFootsteps();
        }

        private void Update()
        {
            // Each early return skips camera, movement and head bob for the frame but still fades
            // out the footsteps.
            if (_playerState == CharacterState.Interacting)
            {
                StopFootsteps();
                return;
            }
            
            if (_uiBlockingWindowsService.IsAnyBlockingWindowOpen())
            {
                StopFootsteps();
                return;
            }
            
            // The camera turns before movement, so MoveCommand converts this frame's input with
            // this frame's yaw.
            if (fpcData.cameraData.cameraCanMove)
                _moveCameraCommand.Execute();

            if (fpcData.sprintData.enableSprint)
                SprintHandler();

            // JumpHandler reads IsGrounded as left by last frame's move and ground check, because
            // this frame's move has not run yet.
            if (fpcData.jumpData.enableJump)
                JumpHandler();

            if (fpcData.crouchData.enableCrouch)
                CrouchHandler();

            // Look, sprint, jump and crouch handling above still ran; only the Move call, ground
            // check, sound, head bob and state update are skipped.
            if (!fpcData.movementData.playerCanMove)
            {
                StopFootsteps();
                return;
            }

            // GetAxis gives smoothed values in -1..1 per axis; MoveCommand normalizes the longer
            // diagonal.
            _fpcDataHelper.TargetVelocity = new Vector3(Input.GetAxis("Horizontal"), 0f, Input.GetAxis("Vertical"));
            _sprintCommand.Execute();
            _moveCommand.Execute();
            _checkGroundCommand.Execute();
            // Walking needs both input and ground contact after this frame's move, so head bob and
            // the move state stop while airborne.
            _fpcDataHelper.IsWalking = (_fpcDataHelper.TargetVelocity.sqrMagnitude > 0.001f) && _fpcDataHelper.IsGrounded;
            
            UpdateSound();
            
            if (fpcData.headBobData.enableHeadBob)
                _headBobCommand.Execute();

            UpdatePlayerStateFromMovement();
        }
        
        private void UpdatePlayerStateFromMovement()
        {
            if (_player == null || _player.CurrentState == null)
                return;

            if (_player.CurrentState.Value == CharacterState.Interacting)
                return;

            if (_fpcDataHelper != null && _fpcDataHelper.IsWalking)
            {
                if (TryGetMoveState(out CharacterState moveState))
                {
                    // ChangeState is called only when the current state differs from the move
                    // state, not on every frame.
                    if (_player.CurrentState.Value.ToString() != moveState.ToString())
                        _player.ChangeState(moveState);
                }
            }
            else
            {
                if (_player.CurrentState.Value != CharacterState.Idle)
                    _player.ChangeState(CharacterState.Idle);
            }
        }
        
        /// <summary>
        /// Returns the first CharacterState member whose name matches one of these movement names,
        /// ignoring case, in the listed order; if none matches, it returns false with Idle and the
        /// caller changes nothing.
        /// </summary>
        private static bool TryGetMoveState(out CharacterState state)
        {
            if (Enum.TryParse("Move", true, out state))
                return true;

            if (Enum.TryParse("Moving", true, out state))
                return true;

            if (Enum.TryParse("Walk", true, out state))
                return true;

            if (Enum.TryParse("Walking", true, out state))
                return true;

            if (Enum.TryParse("Run", true, out state))
                return true;

            if (Enum.TryParse("Running", true, out state))
                return true;

            if (Enum.TryParse("Sprint", true, out state))
                return true;

            if (Enum.TryParse("Sprinting", true, out state))
                return true;

            state = CharacterState.Idle;

            return false;
        }

        private void SprintHandler()
        {
            // Sprinting lasts only while the key is held; pressing it while crouched runs
            // CrouchCommand, which sees IsCrouched true and stands the player up.
            if (fpcData.sprintData.enableSprint && Input.GetKey(fpcData.sprintData.sprintKey))
            {
                _fpcDataHelper.IsSprinting = true;

                if (_fpcDataHelper.IsCrouched)
                    _crouchCommand.Execute();
            }
            else
            {
                _fpcDataHelper.IsSprinting = false;
            }
        }

        private void JumpHandler()
        {
            if (Input.GetKeyDown(fpcData.jumpData.jumpKey) && _fpcDataHelper.IsGrounded)
            {
                _jumpCommand.Execute();
            }
        }

        private void CrouchHandler()
        {
            // Toggle mode: toggle crouch state when key pressed
            if (Input.GetKeyDown(fpcData.crouchData.crouchKey) && !_fpcDataHelper.CrouchData.holdToCrouch)
                _crouchCommand.Execute();

            // Hold-to-crouch mode: crouch while key is held
            if (Input.GetKeyDown(fpcData.crouchData.crouchKey) && _fpcDataHelper.CrouchData.holdToCrouch)
            {
                // CrouchCommand only toggles, so IsCrouched is forced to false first to make this
                // call always crouch; the key-up branch forces true so its call always stands up.
                _fpcDataHelper.IsCrouched = false;
                _crouchCommand.Execute();
                // Returning skips the key-up check in the same frame.
                return;
            }

            if (Input.GetKeyUp(fpcData.crouchData.crouchKey) && _fpcDataHelper.CrouchData.holdToCrouch)
            {
                _fpcDataHelper.IsCrouched = true;
                _crouchCommand.Execute();
            }
        }
        
        private void InitializeFootsteps()
        {
            if (FMODEvents.instance == null)
                return;

            EventReference footsteps = FMODEvents.instance.playerFootsteps;
            if (footsteps.IsNull)
                return;

            playerFootsteps = RuntimeManager.CreateInstance(footsteps);
            playerFootsteps.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
        }

        private void UpdateSound()
        {
            if (!playerFootsteps.isValid())
                return;

            // update sound instance position
            playerFootsteps.set3DAttributes(RuntimeUtils.To3DAttributes(gameObject));
            // The event's MoveSpeed parameter is set to 1 while sprinting and 0 otherwise.
            playerFootsteps.setParameterByName(
                MoveSpeedParameter,
                _fpcDataHelper.IsSprinting ? 1f : 0f);

            // Uses the controller's actual horizontal velocity rather than input, so walking into
            // a wall plays no steps; the 0.01 threshold equals 0.1 units per second.
            Vector3 velocity = _controller.velocity;
            velocity.y = 0f;

            if (_fpcDataHelper.IsGrounded && velocity.sqrMagnitude > 0.01f)
            {
                PLAYBACK_STATE playbackState;
                playerFootsteps.getPlaybackState(out playbackState);
                // Starting only from STOPPED keeps the event from restarting every frame while it
                // plays.
                if (playbackState.Equals(PLAYBACK_STATE.STOPPED))
                {
                    playerFootsteps.start();
                }
            }
            else
            {
                PLAYBACK_STATE playbackState;
                playerFootsteps.getPlaybackState(out playbackState);
                if (!playbackState.Equals(PLAYBACK_STATE.STOPPED))
                {
                    playerFootsteps.stop(STOP_MODE.ALLOWFADEOUT);
                }
            }
        }

        private void StopFootsteps()
        {
            if (playerFootsteps.isValid())
                playerFootsteps.stop(STOP_MODE.ALLOWFADEOUT);
        }

        /// <summary>
        /// Stops the instance with a fade-out and releases it so FMOD can free it.
        /// </summary>
        private void OnDestroy()
        {
            if (!playerFootsteps.isValid())
                return;
            
            playerFootsteps.stop(STOP_MODE.ALLOWFADEOUT);
            playerFootsteps.release();
        }
    }
}
