/*
 * Each frame, while the player holds an item whose currency type is Placeable, a ghost copy of
 * that item's preview prefab follows the screen-centre ray. The ghost is lifted so its box bottom
 * rests on the hit point, and its rotated box is checked against the placement zones and their
 * blocker layers; a hint and a coloured footprint show the result. On E at a valid spot, one unit
 * is taken from the holder's inventory, the real prefab is spawned through the DI container,
 * stored via PlaceablesPersistenceService, and PlaceablePlacedSignal fires. Tick and its helpers
 * share the ghost, its cached components, the yaw and the validity flag, and ClearPreview resets
 * all of them whenever placement mode ends.
 */
using Db.Currencies;
using Game.Characters.Interfaces;
using Game.Core.Uids;
using Game.Currency;
using Game.Inventory.Abstractions;
using Game.Placeables.Signals;
using Game.PlayerHeldItem;
using Game.UI.Hud;
using UnityEngine;
using Zenject;

namespace Game.Placeables
{
    /// <summary>
    /// Режим установки: когда игрок в руках держит валюту типа Placeable,
    /// в мир проецируется призрак префаба, привязанный к точке на земле
    /// в центре экрана (максимум на 20 м от камеры). Игрок может
    /// повернуть призрак колёсиком мыши.
    /// По нажатию E объект реально размещается на этом месте, если он целиком
    /// внутри зоны установки и ничем не перекрыт — валюта списывается
    /// из инвентаря, и в мире появляется настоящий префаб.
    /// </summary>
    public sealed class PlaceablePlacementSystem : IInitializable, ITickable
    {
        private const float MaxDistance = 20f;
        /// <summary>
        /// Degrees added or subtracted in each frame where the wheel axis passes
        /// ScrollWheelStepThreshold; the step does not grow with how far the wheel moved.
        /// </summary>
        private const float PlacementRotationStepDegrees = 1f;
        /// <summary>
        /// Dead zone for the scroll axis: values within plus or minus 0.01 leave the yaw unchanged.
        /// </summary>
        private const float ScrollWheelStepThreshold = 0.01f;
        private const int PreviewHintPriority = 100;

        private readonly IPlayer _player;
        private readonly IPlayerHeldItemService _heldItemService;
        private readonly ICurrenciesBase _currenciesBase;
        private readonly ICurrencyInventoryService _currencyInventoryService;
        private readonly PlaceablesDatabase _database;
        /// <summary>
        /// Searched in array order. The array itself is never null after construction, but entries
        /// may be null and every loop skips them.
        /// </summary>
        private readonly PlaceableZone[] _placementZones;
        private readonly InteractHintController _interactHintController;
        private readonly IPlacementModeState _placementModeState;
        private readonly PlaceablesPersistenceService _persistenceService;
        private readonly DiContainer _container;
        private readonly SignalBus _signalBus;

        /// <summary>
        /// Owner key handed to the hint controller so Clear removes only the hint this system set;
        /// it is static, so all instances share it.
        /// </summary>
        private static readonly object PreviewHintSource = new();

        /// <summary>
        /// Taken once in Initialize; while it is null, Tick only tears placement mode down.
        /// </summary>
        private Camera _camera;

        private GameObject _previewObject;
        private PlaceableView _previewPlaceable;
        private PlaceablePreviewView _previewPreview;
        private float _currentYaw;
        private bool _isPreviewValid;
        /// <summary>
        /// Currency the current ghost was built for; EnsurePreview rebuilds the ghost when the held
        /// currency differs.
        /// </summary>
        private Uid _previewCurrencyId = Uid.Empty;

        /// <summary>
        /// Reused result buffer for the blocker overlap test; only whether the count is zero is
        /// read, so its size of 32 does not change the outcome.
        /// </summary>
        private readonly Collider[] _overlapBuffer = new Collider[32];

        public PlaceablePlacementSystem(
            IPlayer player,
            IPlayerHeldItemService heldItemService,
            ICurrenciesBase currenciesBase,
            ICurrencyInventoryService currencyInventoryService,
            PlaceablesDatabase database,
            PlaceableZone[] placementZones,
            InteractHintController interactHintController,
            IPlacementModeState placementModeState,
            PlaceablesPersistenceService persistenceService,
            SignalBus signalBus,
            DiContainer container)
        {
            _player = player;
            _heldItemService = heldItemService;
            _currenciesBase = currenciesBase;
            _currencyInventoryService = currencyInventoryService;
            _database = database;
            // A null zone array becomes an empty one so the loops need no null check; with no
            // zones FindZoneContainingFootprint returns null and no spot is ever valid.
            _placementZones = placementZones ?? System.Array.Empty<PlaceableZone>();
            _interactHintController = interactHintController;
            _placementModeState = placementModeState;
            _persistenceService = persistenceService;
            _signalBus = signalBus;
            _container = container;
        }

        public void Initialize()
        {
            // Fetched here rather than in the constructor; if the player returns no camera, Tick
            // keeps clearing placement mode every frame.
            _camera = _player.GetCamera();
        }

        public void Tick()
        {
            if (_camera == null)
            {
                SetAllPlacementZoneVisuals(false);
                ClearPreview();
                return;
            }

            // Holding nothing, or holding a currency that is not Placeable, hides every zone
            // visual and drops the ghost; ClearPreview does little when no ghost exists, so
            // running it every frame is fine.
            if (!TryGetHeldPlaceable(out Uid currencyId))
            {
                SetAllPlacementZoneVisuals(false);
                ClearPreview();
                return;
            }

            // Zone visuals stay on while a placeable is held, even on frames where the ray misses
            // and the ghost is hidden.
            SetAllPlacementZoneVisuals(true);

            EnsurePreview(currencyId);
            // EnsurePreview leaves _previewPlaceable null when the database has no preview prefab
            // for this currency or the prefab has no PlaceableView.
            if (_previewPlaceable == null)
            {
                ClearPreview();
                return;
            }

            float scroll = Input.GetAxis("Mouse ScrollWheel");
            if (scroll > ScrollWheelStepThreshold)
            {
                // Mathf.Repeat wraps the yaw into the range 0 to 360: 359 + 1 gives 0, and 0 - 1
                // gives 359.
                _currentYaw = Mathf.Repeat(_currentYaw + PlacementRotationStepDegrees, 360f);
            }
            else if (scroll < -ScrollWheelStepThreshold)
            {
                _currentYaw = Mathf.Repeat(_currentYaw - PlacementRotationStepDegrees, 360f);
            }

            // Ray through the viewport point (0.5, 0.5), the middle of the screen.
            Ray ray = _camera.ViewportPointToRay(Vector3.one * 0.5f);
            // The ray only hits the ground layers of the zones; the ghost's colliders are disabled
            // in EnsurePreview, so it cannot catch the ray even when the mask falls back to all
            // layers.
            LayerMask groundMask = CombineGroundMasks(_placementZones);
            // Triggers are ignored, and ground farther than MaxDistance counts as no hit.
            bool hasHit = Physics.Raycast(ray, out RaycastHit hit, MaxDistance, groundMask, QueryTriggerInteraction.Ignore);

            if (!hasHit)
            {
                // With no ground under the crosshair the ghost is hidden and the mode flag and
                // hint are cleared, but the ghost object is kept for later frames.
                SetPreviewActive(false);
                return;
            }

            Quaternion rotation = Quaternion.Euler(0f, _currentYaw, 0f);

            Vector3 basePosition = hit.point;
            Vector3 boxCenter;
            Vector3 boxHalfExtents;
            // The box is first computed at the raw hit point, then the base is raised by the gap
            // between the hit and the box bottom, and the box is recomputed at the new base.
            // Example: hit at y = 0 with local box centre (0, 0, 0) and height 2 gives centre y 0
            // and bottom y -1, so the base moves up by 1 and the box spans y 0 to 2. Only yaw is
            // applied, so rotation never changes the vertical half extent.
            _previewPlaceable.GetWorldBox(basePosition, rotation, out boxCenter, out boxHalfExtents);
            float boxHalfHeight = boxHalfExtents.y;
            float boxBottomY = boxCenter.y - boxHalfHeight;
            basePosition.y += hit.point.y - boxBottomY;
            _previewPlaceable.GetWorldBox(basePosition, rotation, out boxCenter, out boxHalfExtents);

            // Must be set before UpdatePreviewVisuals, which converts the box bottom into the
            // ghost's local space.
            _previewObject.transform.SetPositionAndRotation(basePosition, rotation);

            // The first zone in array order that holds all four footprint corners decides which
            // blocker mask is used.
            PlaceableZone activeZone = FindZoneContainingFootprint(boxCenter, boxHalfExtents, rotation);

            bool zoneAllows = activeZone != null;
            // Blockers are tested only when a zone was found; the && keeps a null activeZone from
            // being dereferenced.
            bool placementFree = zoneAllows && IsPlacementFree(boxCenter, boxHalfExtents, rotation, activeZone.BlockersMask);
            _isPreviewValid = zoneAllows && placementFree;

            UpdatePreviewVisuals(boxCenter, boxHalfExtents);
            SetPreviewActive(true);
            SetPreviewHint(_isPreviewValid);

            // Committed only in a frame where the spot was just found valid, with the same
            // position and rotation the ghost shows.
            if (Input.GetKeyDown(KeyCode.E) && _isPreviewValid)
            {
                CommitPlacement(currencyId, basePosition, rotation);
            }
        }

        /// <summary>
        /// Returns true only when a held item exists and has a value, its Uid is known to the
        /// currency base, and that currency's type is Placeable. currencyId stays Uid.Empty only
        /// when nothing is held; otherwise it holds the item's Uid even when false is returned.
        /// </summary>
        private bool TryGetHeldPlaceable(out Uid currencyId)
        {
            currencyId = Uid.Empty;

            if (!_heldItemService.HasHeldItem || !_heldItemService.HeldItem.HasValue)
            {
                return false;
            }

            currencyId = _heldItemService.HeldItem.Value.Uid;

            if (!_currenciesBase.TryGetCurrency(currencyId, out CurrencyVo currencyVo))
            {
                return false;
            }

            return currencyVo.type == ECurrencyType.Placeable;
        }

        /// <summary>
        /// Keeps the current ghost when it already exists for this currency; otherwise it destroys
        /// it and builds a new one from the database preview prefab. The steps run in order:
        /// activate every child, move them all to layer 0, switch renderers on, disable
        /// interactables, find the PlaceableView, then disable physics and add the footprint view.
        /// A new ghost starts at yaw 0, so switching items resets the rotation, while keeping the
        /// same item keeps it.
        /// </summary>
        private void EnsurePreview(Uid currencyId)
        {
            if (_previewObject != null && _previewCurrencyId == currencyId)
            {
                return;
            }

            ClearPreview();

            if (_database == null || !_database.TryGetPreviewPrefab(currencyId, out GameObject prefab))
            {
                return;
            }

            _previewObject = Object.Instantiate(prefab);
            _previewObject.name = "Preview_" + prefab.name;
            ForceActivateHierarchy(_previewObject);
            SetLayerRecursively(_previewObject, 0);
            EnableRenderers(_previewObject);
            DisableInteractables(_previewObject);

            _previewPlaceable = _previewObject.GetComponentInChildren<PlaceableView>(true);
            // Without a PlaceableView the ghost cannot be measured, so the fresh instance is
            // destroyed and the caller sees a null _previewPlaceable.
            if (_previewPlaceable == null)
            {
                Object.Destroy(_previewObject);
                _previewObject = null;
                return;
            }

            // Disabled colliders are ignored by the ground raycast and the overlap test, so the
            // ghost never blocks or supports itself; kinematic bodies keep it from falling under
            // gravity.
            DisablePhysics(_previewObject);

            // Added after DisablePhysics, so the collider of the footprint quad is removed inside
            // PlaceablePreviewView.Initialize instead.
            _previewPreview = _previewObject.AddComponent<PlaceablePreviewView>();
            _previewPreview.Initialize();

            _previewCurrencyId = currencyId;
            _currentYaw = 0f;
        }

        private static void SetLayerRecursively(GameObject root, int layer)
        {
            Transform[] transforms = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < transforms.Length; i++)
            {
                transforms[i].gameObject.layer = layer;
            }
        }

        private static void EnableRenderers(GameObject root)
        {
            Renderer[] renderers = root.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                if (!renderers[i].gameObject.activeSelf)
                {
                    renderers[i].gameObject.SetActive(true);
                }

                renderers[i].enabled = true;
            }
        }

        private static void DisableInteractables(GameObject root)
        {
            Game.Interactables.Impls.ABaseInteractable[] interactables = root.GetComponentsInChildren<Game.Interactables.Impls.ABaseInteractable>(true);
            for (int i = 0; i < interactables.Length; i++)
            {
                interactables[i].enabled = false;
            }
        }

        private static void ForceActivateHierarchy(GameObject root)
        {
            Transform[] transforms = root.GetComponentsInChildren<Transform>(true);
            for (int i = 0; i < transforms.Length; i++)
            {
                GameObject go = transforms[i].gameObject;
                if (!go.activeSelf)
                {
                    go.SetActive(true);
                }
            }
        }

        private static void DisablePhysics(GameObject root)
        {
            Collider[] colliders = root.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < colliders.Length; i++)
            {
                colliders[i].enabled = false;
            }

            Rigidbody[] rigidbodies = root.GetComponentsInChildren<Rigidbody>(true);
            for (int i = 0; i < rigidbodies.Length; i++)
            {
                rigidbodies[i].isKinematic = true;
            }
        }

        /// <summary>
        /// True when no non-trigger collider on the zone's blocker layers overlaps the oriented
        /// box; halfExtents are in the box's own frame and rotation orients them.
        /// </summary>
        private bool IsPlacementFree(Vector3 center, Vector3 halfExtents, Quaternion rotation, LayerMask blockersMask)
        {
            int count = Physics.OverlapBoxNonAlloc(center, halfExtents, _overlapBuffer, rotation, blockersMask, QueryTriggerInteraction.Ignore);
            return count == 0;
        }

        /// <summary>
        /// Все 4 угла повёрнутого бокса должны лежать внутри зоны установки по горизонтали.
        /// </summary>
        private bool IsFootprintInsideZone(PlaceableZone zone, Vector3 center, Vector3 halfExtents, Quaternion rotation)
        {
            // The corners are centre plus or minus right times x and forward times z of the yawed
            // box, taken at the height of the box centre.
            Vector3 right = rotation * Vector3.right;
            Vector3 forward = rotation * Vector3.forward;
            Vector3 plusRightPlus = center + right * halfExtents.x + forward * halfExtents.z;
            Vector3 plusRightMinus = center + right * halfExtents.x - forward * halfExtents.z;
            Vector3 minusRightPlus = center - right * halfExtents.x + forward * halfExtents.z;
            Vector3 minusRightMinus = center - right * halfExtents.x - forward * halfExtents.z;
            return zone.ContainsPointXZ(plusRightPlus)
                && zone.ContainsPointXZ(plusRightMinus)
                && zone.ContainsPointXZ(minusRightPlus)
                && zone.ContainsPointXZ(minusRightMinus);
        }

        /// <summary>
        /// Первая зона, полностью покрывающая footprint в XZ; null — установка запрещена.
        /// </summary>
        private PlaceableZone FindZoneContainingFootprint(Vector3 center, Vector3 halfExtents, Quaternion rotation)
        {
            for (int i = 0; i < _placementZones.Length; i++)
            {
                PlaceableZone zone = _placementZones[i];
                if (zone == null)
                {
                    continue;
                }

                if (IsFootprintInsideZone(zone, center, halfExtents, rotation))
                {
                    return zone;
                }
            }

            return null;
        }

        /// <summary>
        /// ORs the GroundMask of every non-null zone; for example, masks 0b0001 and 0b0100 give
        /// 0b0101. A result of 0, from no zones or all-empty masks, lets the ray hit all layers
        /// instead of none. The mask is rebuilt on every tick.
        /// </summary>
        private static LayerMask CombineGroundMasks(PlaceableZone[] zones)
        {
            int combinedMask = 0;
            for (int i = 0; i < zones.Length; i++)
            {
                if (zones[i] != null)
                {
                    combinedMask |= zones[i].GroundMask.value;
                }
            }

            if (combinedMask == 0)
            {
                combinedMask = Physics.AllLayers;
            }

            return new LayerMask { value = combinedMask };
        }

        private void SetAllPlacementZoneVisuals(bool active)
        {
            for (int i = 0; i < _placementZones.Length; i++)
            {
                if (_placementZones[i] != null)
                {
                    _placementZones[i].SetVisualActive(active);
                }
            }
        }

        /// <summary>
        /// The quad matches the box's full X and Z size and sits 0.02 above the box bottom, just
        /// over the ground it rests on. The point is converted into the ghost root's local space
        /// because the quad is parented to that root.
        /// </summary>
        private void UpdatePreviewVisuals(Vector3 boxCenter, Vector3 halfExtents)
        {
            if (_previewPreview == null || _previewPlaceable == null)
            {
                return;
            }

            Vector2 footprint = new Vector2(halfExtents.x * 2f, halfExtents.z * 2f);
            Vector3 centerOnGround = new Vector3(boxCenter.x, boxCenter.y - halfExtents.y + 0.02f, boxCenter.z);
            Vector3 localPosition = _previewObject.transform.InverseTransformPoint(centerOnGround);

            _previewPreview.SetFootprintSize(footprint);
            _previewPreview.SetFootprintLocalPosition(localPosition);
            _previewPreview.SetValid(_isPreviewValid);
        }

        /// <summary>
        /// Nothing spawns when there is no owning inventory or when RemoveCurrency returns false.
        /// The prefab is spawned through the DI container so its components receive injection, then
        /// tagged with a new GUID in "N" form (32 hex digits, no hyphens), which keys it in the
        /// save data and in the signal. The stored yaw is rotation.eulerAngles.y, in the range 0 to
        /// 360.
        /// </summary>
        private void CommitPlacement(Uid currencyId, Vector3 position, Quaternion rotation)
        {
            if (!_heldItemService.OwnerInventoryUid.HasValue)
            {
                return;
            }

            if (!_currencyInventoryService.RemoveCurrency(_heldItemService.OwnerInventoryUid.Value, new CurrencyAmount(currencyId, 1L)))
            {
                return;
            }

            if (_database == null || !_database.TryGetPrefab(currencyId, out GameObject prefab))
            {
                return;
            }

            GameObject instance = _container.InstantiatePrefab(prefab, position, rotation, null);

            PlaceableView placed = instance.GetComponentInChildren<PlaceableView>();
            string instanceId = System.Guid.NewGuid().ToString("N");
            if (placed != null)
            {
                placed.SetRuntimeInstanceId(instanceId);
            }

            float yawDeg = rotation.eulerAngles.y;
            _persistenceService.RegisterPlaced(instanceId, currencyId, position, yawDeg);

            _signalBus.Fire(new PlaceablePlacedSignal(currencyId, instanceId, position, yawDeg));
        }

        /// <summary>
        /// The placement-mode flag mirrors whether the ghost is shown; hiding it also drops this
        /// system's hint.
        /// </summary>
        private void SetPreviewActive(bool active)
        {
            if (_previewObject != null)
            {
                _previewObject.SetActive(active);
            }

            _placementModeState.SetActive(active);

            if (!active)
            {
                _interactHintController.Clear(PreviewHintSource);
            }
        }

        /// <summary>
        /// The rotate hint appears as the second line in both cases; the priority and source key go
        /// to the controller with it.
        /// </summary>
        private void SetPreviewHint(bool canPlace)
        {
            string firstLine = canPlace ? "Нажми E чтобы установить" : "Нельзя установить здесь";
            _interactHintController.SetHint(firstLine, "Колёсико мыши — повернуть", PreviewHintPriority, PreviewHintSource);
        }

        /// <summary>
        /// Can run every frame: it resets all ghost state even when no ghost exists and clears the
        /// mode flag and hint each time. Object.Destroy takes effect at the end of the frame, but
        /// the fields are nulled at once, so the rest of the frame treats the ghost as gone.
        /// </summary>
        private void ClearPreview()
        {
            if (_previewObject != null)
            {
                Object.Destroy(_previewObject);
            }

            _previewObject = null;
            _previewPlaceable = null;
            _previewPreview = null;
            _previewCurrencyId = Uid.Empty;
            _isPreviewValid = false;
            _placementModeState.SetActive(false);
            _interactHintController.Clear(PreviewHintSource);
        }
    }
}
