/*
 * Each frame, casts a ray from the centre of the player's camera up to 10 units against one
 * physics layer, triggers included. It looks for an IInteractable on the hit object and shows that
 * object's hint while it is in range and interactable. Pressing E hands the object to
 * InteractionManager, with the player held in the Interacting state until that async call ends.
 * Three fields track which object and text were last shown, so the hint controller is called only
 * on changes and cleared once. Initialize must run first to fetch the camera, and placement mode
 * suppresses everything except clearing a shown hint.
 */
using Cysharp.Threading.Tasks;
using Game.Characters.Interfaces;
using Game.Interactables;
using Game.Interactables.Managers;
using Game.Placeables;
using Game.UI.Hud;
using UnityEngine;
using Zenject;

namespace Game
{
    public sealed class PlayerInteractionSystem : IInitializable, ITickable
    {
        /// <summary>
        /// This is a mask with only bit 11 set (1 &lt;&lt; 11 = 2048), so only colliders on layer
        /// 11 can be hit.
        /// </summary>
        private const int InteractableLayer = 1 << 11;
        
        private readonly IPlayer _player;
        private readonly InteractionManager _interactionManager;
        private readonly InteractHintController _interactHintController;
        private readonly IPlacementModeState _placementModeState;
        
        private Camera _mainCamera;
        private IInteractable _currentObj;
        private string _currentHintText;
        /// <summary>
        /// This is true while the controller is showing a hint. Every Clear call resets it, so
        /// Clear is not repeated on later frames.
        /// </summary>
        private bool _hintRequested;
        
        private readonly float _maxDistance = 10f;

        public PlayerInteractionSystem(
            IPlayer player, 
            InteractionManager interactionManager,
            InteractHintController interactHintController,
            IPlacementModeState placementModeState)
        {
            _player = player;
            _interactionManager = interactionManager;
            _interactHintController = interactHintController;
            _placementModeState = placementModeState;
        }

        public void Initialize()
        {
            // The camera is fetched once. If it is null or destroyed, Tick returns immediately on
            // every frame.
            _mainCamera = _player.GetCamera();
        }

        /// <summary>
        /// Because Tick is async void, it returns to Zenject at the first await. Later frames still
        /// call it while an interaction is pending, but they stop at the state check.
        /// </summary>
        public async void Tick()
        {
            if (!_mainCamera || _player.CurrentState.Value is CharacterState.Interacting) return;

            if (_placementModeState.IsActive)
            {
                if (_hintRequested)
                {
                    _interactHintController.Clear();
                    _hintRequested = false;
                }
                return;
            }

            // Vector3.one * 0.5f gives viewport point (0.5, 0.5), the screen centre, so the ray
            // follows the crosshair.
            Ray ray = _mainCamera.ViewportPointToRay(Vector3.one * 0.5f);
            Debug.DrawRay(ray.origin, ray.direction * _maxDistance, Color.yellow);

            // QueryTriggerInteraction.Collide lets trigger colliders block and be hit. Only the
            // nearest hit on layer 11 is considered.
            if (Physics.Raycast(ray, out RaycastHit hit, _maxDistance, InteractableLayer, QueryTriggerInteraction.Collide))
            {
                var go = hit.collider.gameObject;
                // The component is looked up on the hit collider's own GameObject, not on its
                // parents.
                IInteractable obj = go.GetComponent<IInteractable>();
               
                if (obj != null && obj.IsInInteractionRange(_player) && obj.IsInteractable)
                {
                    string hint = obj.GetInteractionHint();
                    
                    // SetHint runs only when the target, the text or the shown state changes. For
                    // example, the same object with the same hint on the next frame skips the
                    // call.
                    if (obj != _currentObj || !_hintRequested || _currentHintText != hint)
                    {
                        _currentObj = obj;
                        _currentHintText = hint;
                        _interactHintController.SetHint(hint);
                        _hintRequested = true;
                    }
                    
                    if (Input.GetKeyDown(KeyCode.E) && _player.CurrentState.Value != CharacterState.Interacting)
                    {
                        // The hint is cleared and the state switched before the await, so frames
                        // during the interaction exit at the top of Tick.
                        _interactHintController.Clear();
                        _currentHintText = null;
                        _hintRequested = false;
                        _player.ChangeState(CharacterState.Interacting);
                        try
                        {
                            await _interactionManager.HandleInteraction(_player, obj);
                        }
                        finally
                        {
                            // Runs whether HandleInteraction completes, throws or is cancelled,
                            // so the player always returns to Idle.
                            _player.ChangeState(CharacterState.Idle);
                        }
                    }
                    // Returning here keeps the current hint. All other paths fall through and
                    // clear it.
                    return;
                }
            }
            
            // This is reached when the ray misses, finds no IInteractable, or the object is out of
            // range or not interactable.
            if (_hintRequested)
            {
                _interactHintController.Clear();
                _currentHintText = null;
                _hintRequested = false;
            }
            
            _currentObj = null;
            _currentHintText = null;
        }
    }
}
