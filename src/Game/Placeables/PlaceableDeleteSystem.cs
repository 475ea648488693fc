/*
 * Lets the player take a player-placed object back into the inventory by aiming at it and holding
 * X. Each frame, Tick casts a ray from the screen centre and ignores anything that is not a
 * player-placed PlaceableView. It then asks IsPickupBlocked for a refusal reason and tracks how
 * long X has been held on the same target. A full hold calls TryRemovePlaceable, which credits one
 * unit of the placed item's currency before deleting the object. Initialize must run before Tick
 * so that the camera is cached.
 */
using Core.IdMapping;
using Game.Characters.Interfaces;
using Game.Core.Uids;
using Game.Inventory.Abstractions;
using Game.Tavern;
using Game.UI.Hud;
using UnityEngine;
using Zenject;

namespace Game.Placeables
{
    public sealed class PlaceableDeleteSystem : IInitializable, ITickable
    {
        private const float MaxDistance = 10f;
        /// <summary>
        /// Seconds that X must be held on one target. Progress is elapsed time divided by this
        /// value.
        /// </summary>
        private const float HoldSeconds = 3f;
        private const int HintPriority = 40;
        /// <summary>
        /// Key passed with every SetHint and Clear call, so this system replaces or clears only its
        /// own hint.
        /// </summary>
        private static readonly object HintSource = new object();

        private readonly IPlayer _player;
        private readonly InteractHintController _interactHintController;
        private readonly PlaceablesPersistenceService _persistenceService;
        private readonly ICurrencyInventoryService _currencyInventoryService;
        private readonly ITavernStateService _tavernStateService;

        private Camera _camera;
        /// <summary>
        /// Hold state: the placeable that X is being held on, and the Time.time when that hold
        /// began. ResetHold clears both whenever the aim leaves a valid target or X is released.
        /// </summary>
        private PlaceableView _holdTarget;
        private float _holdStartTime;

        public PlaceableDeleteSystem(
            IPlayer player,
            InteractHintController interactHintController,
            PlaceablesPersistenceService persistenceService,
            ICurrencyInventoryService currencyInventoryService,
            ITavernStateService tavernStateService)
        {
            _player = player;
            _interactHintController = interactHintController;
            _persistenceService = persistenceService;
            _currencyInventoryService = currencyInventoryService;
            _tavernStateService = tavernStateService;
        }

        public void Initialize()
        {
            // The camera is read only once. If it is null, every Tick just clears the hint.
            _camera = _player.GetCamera();
        }

        public void Tick()
        {
            if (_camera == null)
            {
                _interactHintController.Clear(HintSource);
                return;
            }

            var ray = _camera.ViewportPointToRay(Vector3.one * 0.5f);
            // The ray starts at the centre of the screen. Mask ~0 hits every layer, but trigger
            // colliders are ignored, so only solid colliders within MaxDistance count.
            if (!Physics.Raycast(ray, out var hit, MaxDistance, ~0, QueryTriggerInteraction.Ignore))
            {
                ResetHold();
                _interactHintController.Clear(HintSource);
                return;
            }

            // The hit collider may sit on a child object, so the view is searched for on the hit
            // object and its parents.
            var placeable = hit.collider.GetComponentInParent<PlaceableView>();
            if (placeable == null)
            {
                ResetHold();
                _interactHintController.Clear(HintSource);
                return;
            }

            // Scene-placed objects can never be picked up and show no hint.
            if (placeable.IsScenePlaced)
            {
                ResetHold();
                _interactHintController.Clear(HintSource);
                return;
            }

            var placeableName = placeable.name;

            if (IsPickupBlocked(placeable, out var reason))
            {
                ResetHold();
                _interactHintController.SetHint(placeableName, reason, HintPriority, HintSource);
                return;
            }

            var holdPressed = Input.GetKey(KeyCode.X);
            float holdProgress = 0f;
            if (holdPressed)
            {
                // Aiming at another placeable while still holding X restarts the timer, so
                // progress never carries over between objects.
                if (_holdTarget != placeable)
                {
                    _holdTarget = placeable;
                    _holdStartTime = Time.time;
                }

                // Example: the hold began at 10.0 and Time.time is 11.5, so progress is 1.5 / 3 =
                // 0.5. Clamp01 caps it at 1 after three seconds.
                holdProgress = Mathf.Clamp01((Time.time - _holdStartTime) / HoldSeconds);
            }
            else
            {
                ResetHold();
            }

            var hintText = "Удерживай X чтобы забрать в инвентарь";
            // When X is not held, -1 is sent in place of a 0..1 progress value.
            _interactHintController.SetHintWithProgress(
                placeableName,
                hintText,
                holdPressed ? holdProgress : -1f,
                HintPriority,
                HintSource);

            // A failed removal does not reset the hold, so progress stays at 1 and removal is
            // retried every frame while X is held.
            if (holdPressed && holdProgress >= 1f)
            {
                if (TryRemovePlaceable(placeable))
                {
                    ResetHold();
                }
            }
        }

        private bool IsPickupBlocked(PlaceableView placeable, out string reason)
        {
            // Checks run in order and the first match supplies the reason. An open tavern blocks
            // every pickup, and a null state service skips this check.
            if (_tavernStateService != null && _tavernStateService.IsOpen)
            {
                reason = "Нельзя забрать пока таверна открыта";
                return true;
            }

            // The true argument includes inactive children. Only Order stations are restricted:
            // one that is processing, or whose view has a current visitor, is blocked.
            var stationInteractable = placeable.GetComponentInChildren<Game.Interactables.Impls.StationInteractable>(true);
            if (stationInteractable != null)
            {
                var stationType = stationInteractable.StationType;
                if (stationType == Db.Stations.EStationType.Order)
                {
                    var station = stationInteractable.Station;
                    if (station != null && station.State.IsProcessing)
                    {
                        reason = "Нельзя забрать пока станция активна";
                        return true;
                    }

                    var orderView = stationInteractable.GetStationView<Game.Stations.OrderStationView>();
                    if (orderView != null && orderView.CurrentVisitor != null)
                    {
                        reason = "Нельзя забрать пока стол занят";
                        return true;
                    }
                }
            }

            reason = null;
            return false;
        }

        private void ResetHold()
        {
            _holdTarget = null;
            _holdStartTime = 0f;
        }

        private bool TryRemovePlaceable(PlaceableView view)
        {
            var runtimeId = view.RuntimeInstanceId;
            // Without a runtime id or a recorded currency, the object cannot become an item again
            // and stays in place.
            if (string.IsNullOrEmpty(runtimeId))
                return false;
            if (!_persistenceService.TryGetPlacedCurrency(runtimeId, out var currencyUid))
                return false;

            var playerUid = UidMappingService.GetOrCreateUid("INV_Player");
            // The currency is added before anything is removed. If the inventory refuses it, the
            // object and its saved record stay untouched and a no-space hint is shown.
            var added = _currencyInventoryService.AddCurrency(
                playerUid,
                new Game.Currency.CurrencyAmount(currencyUid, 1));
            if (!added)
            {
                _interactHintController.SetHint(view.name, "Нет места в инвентаре", HintPriority, HintSource);
                return false;
            }

            _persistenceService.RemovePlaced(runtimeId);
            Object.Destroy(view.gameObject);
            return true;
        }
    }
}
