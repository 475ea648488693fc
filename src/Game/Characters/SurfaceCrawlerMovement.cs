/*
 * Moves a crawler over any collider surface once per physics step, keeping its up axis on a
 * smoothed surface normal. Each step probes the ground with downward rays, blends the normal,
 * steers a random wander direction along the surface and accelerates along it. A capsule sweep
 * clips the step; a blocked step against a wall-like surface is retried as a climb. When heading
 * up a wall it looks for a top face, and on a floor it looks for a lower floor ahead; either can
 * replace the step with a direct snap onto that surface. _smoothedNormal, _probeGroundCollider and
 * _currentSpeed carry state between steps, and a SuckableCapability on the same object that
 * reports BlocksMovement skips the step entirely.
 */
using Game.Weapons.Capabilities;
using UnityEngine;

namespace Game.Characters
{
    /// <summary>
    /// Простое движение таракана: непрерывно *смотрит под лапами* (лучи вдоль себя
    /// и вниз) и прижимается к любой поверхности. Никаких «сфер вокруг центра» —
    /// только локальный up + нормаль под ногами.
    /// Добавь SuckableCapability на тот же объект: при засосе движение блокируется.
    /// </summary>
    public class SurfaceCrawlerMovement : MonoBehaviour
    {
        /// <summary>
        /// Target of the MoveTowards ramp in FixedUpdate; also exposed read-only through MoveSpeed.
        /// </summary>
        [Tooltip("Максимальная скорость ползания (м/с).")]
        [SerializeField] private float _moveSpeed = 0.45f;
        /// <summary>
        /// Example: at 2.8 and a fixed step of 0.02 s, speed grows 0.056 per step, so 0 reaches
        /// 0.45 on the ninth step.
        /// </summary>
        [Tooltip("Разгон до _moveSpeed (м/с²). Остановка при упоре — мгновенная (скорость сбрасывается).")]
        [SerializeField] private float _acceleration = 2.8f;
        /// <summary>
        /// Lower bound, in seconds, of the uniform random wait drawn by ScheduleNextWander before
        /// the next wander direction is picked.
        /// </summary>
        [SerializeField] private float _wanderIntervalMin = 1.2f;
        /// <summary>
        /// Upper bound of that wait.
        /// </summary>
        [SerializeField] private float _wanderIntervalMax = 3.5f;

        /// <summary>
        /// Reach of the ground rays; the world-down fallback starts 0.5 m above the body and adds 1
        /// m, so it reaches _rayLength + 0.5 below the body.
        /// </summary>
        [SerializeField] private float _rayLength = 2f;
        /// <summary>
        /// Lifts the local-down ray origin along the body's up so a body resting on the ground
        /// still starts its ray above it; the same amount is added to the ray length.
        /// </summary>
        [SerializeField] private float _probeLift = 0.06f;
        /// <summary>
        /// Gap kept between the snapped position and the hit point, measured along the hit normal.
        /// </summary>
        [SerializeField] private float _surfaceOffset = 0.02f;
        /// <summary>
        /// Used as 1 - exp(-rate * dt) so blending does not depend on frame rate; at 8 and dt 0.02
        /// each blend moves about 14.8% of the way.
        /// </summary>
        [SerializeField] private float _normalSmooth = 8f;
        /// <summary>
        /// Same exponential form for rotation; at 10 and dt 0.02 each step closes about 18.1% of
        /// the gap.
        /// </summary>
        [SerializeField] private float _rotationSmooth = 10f;
        [Tooltip("Слои поверхностей под ногами. Слой самого таракана не нужен: лучи игнорируют свои коллайдеры, но лишний слой в маске не мешает.")]
        [SerializeField] private LayerMask _surfaceLayers = ~(1 << 2);

        [Tooltip("Стены и препятствия. Слой самого таракана лучше исключить (отдельный layer), иначе CapsuleCast может зацепить свою капсулу.")]
        [SerializeField] private LayerMask _blockLayers = ~(1 << 2);
        [Tooltip("Зазор только при реальном столкновении в sweep. Не вычитается из полного шага, если препятствий нет (иначе skin > |delta| обнуляет движение).")]
        [SerializeField] private float _skinWidth = 0.02f;
        [Tooltip("Смещение капсулы вдоль нормали перед CapsuleCast. Без него sweep почти всегда даёт попадание в пол с distance≈0 и горизонтальное движение обнуляется.")]
        [SerializeField] private float _sweepLiftFromSurface = 0.08f;

        [Tooltip("Если |dot(нормаль, up)| меньше этого — считаем поверхность «стеной» и пробуем заползать вверх при упоре.")]
        [SerializeField] private float _wallMaxPlaneDotUp = 0.55f;
        [Tooltip("Сколько смешивать вверх (мир) и исходное направление вдоль пола при заползании на стену. 0.5–0.7 обычно ок.")]
        [SerializeField] private float _climbUpBias = 0.58f;
        /// <summary>
        /// Faster normal blend used only when a step is blocked by a wall; at 14 and dt 0.02 about
        /// 24.4% per step.
        /// </summary>
        [SerializeField] private float _climbNormalBlend = 14f;
        [Tooltip("Смещение блуждания вниз вдоль стены (легче сходить на пол).")]
        [SerializeField] private float _wallDescendBias = 0.28f;
        [Tooltip("Добавка вниз в направлении заползания при упоре в стену (вместе с _wallDescendBias).")]
        [SerializeField] private float _climbDescendBias = 0.18f;

        [Tooltip("Длина лучей поиска горизонтальной кромки (крышка ящика) с боковой стены.")]
        [SerializeField] private float _ledgeProbeDistance = 0.55f;
        [Tooltip("Минимум dot(нормаль, up) для поверхности, на которую переползаем с вертикали.")]
        [SerializeField] private float _ledgeMinNormalDotUp = 0.52f;
        [Tooltip("Кромка должна быть не ниже ног больше чем на это (м).")]
        [SerializeField] private float _ledgeMaxBelowFeet = 0.12f;
        [Tooltip("Минимум dot(направление движения, вверх вдоль стены), чтобы включать переход со стены на верхнюю грань.")]
        [SerializeField] private float _wallToTopMinUpDot = 0.35f;
        [Tooltip("Насколько выше центра таракана поднимать лучи поиска верхней грани.")]
        [SerializeField] private float _wallTopProbeUpOffset = 0.16f;
        [Tooltip("Насколько уводить лучи внутрь от вертикальной поверхности при поиске крышки.")]
        [SerializeField] private float _wallTopProbeInwardOffset = 0.05f;

        /// <summary>
        /// When false, TryFindDropBelowAhead is never called and the crawler does not step off
        /// shelves.
        /// </summary>
        [SerializeField] private bool _allowDropFromEdges = true;
        [Tooltip("Насколько вперёд по касательной смотрим «ступень» вниз при спрыге с полки.")]
        [SerializeField] private float _dropEdgeLookAhead = 0.22f;
        /// <summary>
        /// World height above the feet at which the three drop rays start.
        /// </summary>
        [SerializeField] private float _dropDownRayStartHeight = 0.45f;
        [Tooltip("Минимальная высота обрыва, чтобы разрешить спрыг (м).")]
        [SerializeField] private float _minDropHeightToTrigger = 0.07f;
        /// <summary>
        /// Drops deeper than this are rejected, and the drop rays reach 2.6 + 0.45 + 0.5 m with the
        /// defaults.
        /// </summary>
        [SerializeField] private float _maxDropHeight = 2.6f;
        [Tooltip("Поверхность считается «полом/полкой», если |dot(n,up)| >= этого (для спрыга и отличия от стены).")]
        [SerializeField] private float _floorMinDotUp = 0.62f;

        [Tooltip("Если два попадания луча почти на одной дистанции (угол пол/стена), выбираем стабильно: сначала коллайдер прошлого кадра, иначе ближе к _smoothedNormal.")]
        [SerializeField] private float _probeTieBreakDistance = 0.03f;

        [Tooltip("Лог раз в N вызовов FixedUpdate (1 = каждый физ. кадр).")]
        [SerializeField] private int _debugEveryFixedFrames = 15;
        /// <summary>
        /// Master switch for all logging; the tick counter still advances when it is off.
        /// </summary>
        [SerializeField] private bool _debugMovement = false;
        /// <summary>
        /// Transform that is actually moved and rotated; defaults to this object, and the Rigidbody
        /// is read from it.
        /// </summary>
        [SerializeField] private Transform _moveRoot;
        /// <summary>
        /// When no capsule is assigned or found, ClampDeltaByCapsuleSweep returns the step
        /// unchanged.
        /// </summary>
        [SerializeField] private CapsuleCollider _capsule;

        private Rigidbody _rigidbody;
        private SuckableCapability _suckable;
        /// <summary>
        /// Blended up vector used for orientation, sweep lift, wander basis and as the reference
        /// normal in ray tie-breaks.
        /// </summary>
        private Vector3 _smoothedNormal = Vector3.up;
        /// <summary>
        /// World-space wander direction; each step projects it onto the current surface, so it
        /// stays meaningful after moving onto a new face.
        /// </summary>
        private Vector3 _wanderTangent = Vector3.forward;
        private float _nextWanderTime;
        /// <summary>
        /// Ground collider from the last probe or snap: preferred in ray tie-breaks, skipped by the
        /// capsule sweep so the floor never blocks, and a stop for drop rays.
        /// </summary>
        private Collider _probeGroundCollider;
        private int _debugFixedTick;
        /// <summary>
        /// Nearest blocking distance from the last sweep, or the full step length when nothing
        /// blocked; debug output only.
        /// </summary>
        private float _dbgLastSweepMinDist;
        private int _dbgLastSweepHitCount;
        private int _dbgLastBlockingHits;
        /// <summary>
        /// Reset to zero whenever a step is skipped, blocked or replaced by a snap, so movement
        /// always restarts from rest.
        /// </summary>
        private float _currentSpeed;

        /// <summary>
        /// Reads zero after any step that did not move normally.
        /// </summary>
        public float CurrentSpeed => _currentSpeed;
        public float MoveSpeed => _moveSpeed;

        /// <summary>
        /// Resolves references once; GetComponentInChildren also searches this object itself before
        /// its children.
        /// </summary>
        private void Awake()
        {
            if (_moveRoot == null)
                _moveRoot = transform;

            _rigidbody = _moveRoot.GetComponent<Rigidbody>();
            _suckable = GetComponent<SuckableCapability>();
            if (_capsule == null)
                _capsule = GetComponentInChildren<CapsuleCollider>();
            if (_capsule == null)
                Debug.LogWarning($"[SurfaceCrawler:{name}] Нет CapsuleCollider — sweep отключён, delta может быть небезопасным.", this);
        }

        /// <summary>
        /// Restarts from rest aligned with the current pose; the stored wander direction is kept
        /// until the newly scheduled change.
        /// </summary>
        private void OnEnable()
        {
            ScheduleNextWander();
            _smoothedNormal = _moveRoot.up;
            _currentSpeed = 0f;
            _probeGroundCollider = null;
        }

        /// <summary>
        /// Движение только в FixedUpdate. Rigidbody обязан быть Kinematic при использовании MovePosition/MoveRotation.
        /// </summary>
        private void FixedUpdate()
        {
            // Throttles logs: with 15 only every fifteenth tick logs, and values of 1 or less log
            // every tick without reaching the modulo.
            _debugFixedTick++;
            bool dbg = _debugMovement
                       && (_debugEveryFixedFrames <= 1
                           || (_debugFixedTick % _debugEveryFixedFrames == 0));

            // Sucking freezes the crawler in place; pose and normal are left untouched.
            if (_suckable != null && _suckable.BlocksMovement)
            {
                _currentSpeed = 0f;
                if (dbg)
                    Debug.Log($"[SurfaceCrawler:{name}] Skip: BlocksMovement (Suckable блокирует — засос/UI поимки). timeScale={Time.timeScale}", this);
                return;
            }

            float dt = Time.fixedDeltaTime;
            // Last frame's ground collider is preferred so the choice does not flicker at
            // floor/wall corners; with no ground the pose is left as is.
            if (!TryProbeSurface(out RaycastHit hit, dbg, _probeGroundCollider))
            {
                _currentSpeed = 0f;
                if (dbg)
                    Debug.Log($"[SurfaceCrawler:{name}] TryProbeSurface: нет попадания (маска _surfaceLayers? коллайдер под ногами?). pos={_moveRoot.position}", this);
                return;
            }

            // Stored before any later step so the sweep and snap in this same step treat this
            // collider as the floor.
            _probeGroundCollider = hit.collider;

            _smoothedNormal = Vector3.Slerp(
                _smoothedNormal,
                hit.normal,
                1f - Mathf.Exp(-_normalSmooth * dt));

            // Picked in the basis of the already updated normal.
            if (Time.time >= _nextWanderTime)
                PickWanderDirection();

            // Falls back to the body's forward when the wander direction is parallel to the
            // normal, for example a horizontal wander direction on a wall facing it.
            Vector3 tangent = Vector3.ProjectOnPlane(_wanderTangent, _smoothedNormal);
            if (tangent.sqrMagnitude < 1e-6f)
                tangent = Vector3.ProjectOnPlane(_moveRoot.forward, _smoothedNormal);

            tangent.Normalize();

            bool currentIsWall = IsWallLike(hit.normal);
            // Climbing means standing on a wall-like face and heading within about 69.5 degrees of
            // straight up it (dot at least 0.35).
            bool alreadyClimbing = currentIsWall && TryGetUpAlongSurface(hit.normal, out Vector3 upAlongHitSurface) &&
                                   Vector3.Dot(tangent, upAlongHitSurface) >= _wallToTopMinUpDot;

            // Tilts sideways or downward travel on walls toward the floor; skipped while climbing
            // so the ledge search can still fire.
            if (IsWallLike(_smoothedNormal) && !alreadyClimbing)
                ApplyWallDescendBias(ref tangent);

            // Only while climbing can the crawler jump onto a top face found just above it.
            if (alreadyClimbing && TryFindHorizontalLedge(hit.normal, tangent, out RaycastHit sideLedgeHit))
            {
                // Faces the crawler away from the wall edge once on top, by projecting the
                // direction into the wall onto the top face.
                Vector3 ledgeTangent = BuildSurfaceTransitionTangent(
                    hit.normal,
                    sideLedgeHit.normal,
                    tangent);

                // A successful snap replaces the whole step, including the sweep and normal
                // snapping below.
                if (TryApplyLedgeOrDropSnap(sideLedgeHit, ledgeTangent, dt, dbg))
                {
                    _currentSpeed = 0f;
                    return;
                }
            }

            // On a floor-like face, a lower floor ahead within the drop range is snapped to
            // directly instead of walking off.
            if (IsFloorLike(hit.normal) && _allowDropFromEdges && TryFindDropBelowAhead(tangent, out RaycastHit groundHit))
            {
                if (TryApplyLedgeOrDropSnap(groundHit, tangent, dt, dbg))
                {
                    _currentSpeed = 0f;
                    return;
                }
            }

            // Speed ramps up here; it drops straight to zero on any stop rather than easing down.
            _currentSpeed = Mathf.MoveTowards(_currentSpeed, _moveSpeed, _acceleration * dt);
            var delta = tangent * (_currentSpeed * dt);

            // allowedDelta is the part of the step that clears obstacles, shortened by the skin
            // width when something is hit.
            ClampDeltaByCapsuleSweep(delta, out Vector3 allowedDelta, out RaycastHit? blockingHit);
            var effectiveTangent = tangent;

            // Заползание на вертикаль только если уперлись именно в стену и шаг вообще блокирован.
            if (allowedDelta.sqrMagnitude < 1e-10f && delta.sqrMagnitude > 1e-10f && blockingHit.HasValue)
            {
                // Only a fully stopped step against a wall-like blocker tries a climb; partial
                // steps and floor-like blockers do not.
                if (IsWallLike(blockingHit.Value.normal))
                {
                    Vector3 climbNormal = blockingHit.Value.normal;
                    // Turning the normal toward the wall lets the later snap ray, cast along
                    // -_smoothedNormal, reach the wall face.
                    _smoothedNormal = Vector3.Slerp(
                        _smoothedNormal,
                        climbNormal,
                        1f - Mathf.Exp(-_climbNormalBlend * dt));

                    // Climb direction mixes up-the-wall with the original heading, then adds a
                    // small downward pull.
                    Vector3 climbTangent = BuildClimbTangent(climbNormal, delta.normalized);
                    Vector3 climbDelta = climbTangent * (_currentSpeed * dt);
                    // The climb step is swept again; its result replaces allowedDelta, so a
                    // blocked climb also leaves the crawler standing.
                    ClampDeltaByCapsuleSweep(climbDelta, out allowedDelta, out _);
                    // Heading for the rotation switches to the climb only when the climb actually
                    // moves.
                    if (allowedDelta.sqrMagnitude > 1e-10f)
                        effectiveTangent = climbTangent;
                }
            }

            // Упор в стену/препятствие — сразу стоим (копились слабые дельты без порога).
            if (allowedDelta.sqrMagnitude < 1e-10f)
                _currentSpeed = 0f;

            // Still above or beside the surface; SnapToSurface places it at _surfaceOffset from
            // the real hit.
            Vector3 candidatePos = _moveRoot.position + allowedDelta;
            // Cast along the current smoothed normal first, so after a climb turn it looks toward
            // the wall rather than straight down.
            if (!SnapToSurface(candidatePos, _smoothedNormal, out Vector3 pos, out Vector3 n))
            {
                _currentSpeed = 0f;
                if (dbg)
                    Debug.Log($"[SurfaceCrawler:{name}] SnapToSurface: не удалось прижать. candidate={candidatePos}, estNormal={_smoothedNormal}", this);
                return;
            }

            if (dbg)
                Debug.Log(
                    $"[SurfaceCrawler:{name}] ok dt={dt:F4} |delta|={delta.magnitude:F5} |allow|={allowedDelta.magnitude:F5} sweepRawHits={_dbgLastSweepHitCount} blocking={_dbgLastBlockingHits} minDist={_dbgLastSweepMinDist:F4} ground={hit.collider?.name} rb={(_rigidbody != null ? _rigidbody.isKinematic.ToString() : "none")}",
                    this);

            // Second blend of the step, now toward the normal at the new position.
            _smoothedNormal = Vector3.Slerp(
                _smoothedNormal,
                n,
                1f - Mathf.Exp(-_normalSmooth * dt));

            // Forward follows the effective heading flattened onto the surface; up is the smoothed
            // normal.
            Quaternion targetRot = Quaternion.LookRotation(
                Vector3.ProjectOnPlane(effectiveTangent, _smoothedNormal).normalized,
                _smoothedNormal);

            // Rotation eases toward the target while position is applied in full.
            Quaternion rot = Quaternion.Slerp(
                _moveRoot.rotation,
                targetRot,
                1f - Mathf.Exp(-_rotationSmooth * dt));

            // Position and rotation are written together in one call.
            ApplyPose(pos, rot);
        }

        /// <summary>
        /// Two probes in order: down along the body from a slightly lifted origin, then world-down
        /// from 0.5 m above the body with 1 m extra reach; the first foreign hit wins.
        /// </summary>
        private bool TryProbeSurface(out RaycastHit hit, bool dbg = false, Collider preferCollider = null)
        {
            Vector3 origin = _moveRoot.position;
            Vector3 liftedOrigin = origin + _moveRoot.up * _probeLift;

            // 1) Вдоль «низа» таракана (плоско) — на наклонной поверхности даёт наиболее «правильный» первый хит.
            if (TryRaycastSurfaceNonSelf(liftedOrigin, -_moveRoot.up, _rayLength + _probeLift,
                    out hit, _smoothedNormal, preferCollider, dbg, "localDown"))
                return true;

            // 2) Абсолютно вертикально вниз от центра — лучи сквозь наклон/грани идут вдоль глобального -Y.
            //    На горизонтальном полу отработает пункт 1, на ящике/наклоне — пункт 2 подхватит.
            return TryRaycastSurfaceNonSelf(origin + Vector3.up * 0.5f, Vector3.down, _rayLength + 1f,
                out hit, _smoothedNormal, preferCollider, dbg, "worldDown");
        }

        /// <summary>
        /// Position comes from the hit point plus _surfaceOffset along the hit normal; on failure
        /// the outputs are the inputs and false is returned, and callers then abort.
        /// </summary>
        private bool SnapToSurface(Vector3 worldPos, Vector3 estimatedNormal, out Vector3 snappedPos, out Vector3 surfaceNormal)
        {
            snappedPos = worldPos;
            surfaceNormal = estimatedNormal;

            // Origin sits _probeLift + _surfaceOffset above the candidate (0.08 m by default), so
            // the ray of _rayLength + _probeLift reaches _rayLength - _surfaceOffset past it.
            Vector3 castOrigin = worldPos + estimatedNormal * (_probeLift + _surfaceOffset);

            // 1) Вдоль предыдущей статич. нормали (стена → исходный тангет: пол приходит вдоль горизонта).
            if (TryRaycastSurfaceNonSelf(castOrigin, -estimatedNormal, _rayLength + _probeLift,
                    out RaycastHit hit, _smoothedNormal, _probeGroundCollider))
            {
                snappedPos = hit.point + hit.normal * _surfaceOffset;
                surfaceNormal = hit.normal;
                return true;
            }

            // 2) Вертикально вниз — страховка при сильном наклоне/ступенях.
            if (TryRaycastSurfaceNonSelf(worldPos + Vector3.up * 0.5f, Vector3.down, _rayLength + 1f,
                    out hit, _smoothedNormal, _probeGroundCollider))
            {
                snappedPos = hit.point + hit.normal * _surfaceOffset;
                surfaceNormal = hit.normal;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Все попадания по маске. Сначала только чужие коллайдеры с минимальной дистанцией.
        /// Игнорируются свои коллайдеры и дети — иначе собственный коллайдер в луче «перекрывает» пол. Если свои совпали с минимумом — берётся первый чужой.
        /// Если только чужие совпали «почти» по d — выбираем коллайдер, совпадающий с предыдущим кадром; иначе ближе к estimatedNormal (пол vs стена у кромки).
        /// </summary>
        private bool TryRaycastSurfaceNonSelf(Vector3 origin, Vector3 direction, float maxDistance, out RaycastHit hit,
            Vector3 referenceNormal, Collider preferCollider, bool dbg = false, string dbgLabel = "")
        {
            hit = default;

            // RaycastAll is used so this crawler's own colliders can be skipped while farther hits
            // remain; triggers are ignored.
            RaycastHit[] raw = Physics.RaycastAll(origin, direction, maxDistance,
                _surfaceLayers, QueryTriggerInteraction.Ignore);

            if (raw.Length == 0)
            {
                if (dbg)
                    Debug.Log($"[SurfaceCrawler:{name}] Raycast '{dbgLabel}': 0 hits (origin={origin}, len={maxDistance:F2}, mask={_surfaceLayers.value})", this);
                return false;
            }

            // Сначала сортируем всё по дистанции, дежурное попадание «наружу» — минимальное d после игнора своих.
            System.Array.Sort(raw, (a, b) => a.distance.CompareTo(b.distance));

            // minOutside becomes the distance to the nearest hit not belonging to this crawler.
            float minOutside = float.MaxValue;
            bool anyOutside = false;
            for (int i = 0; i < raw.Length; i++)
            {
                if (IsOurCollider(raw[i].collider))
                    continue;
                anyOutside = true;
                if (raw[i].distance < minOutside)
                    minOutside = raw[i].distance;
            }

            // Only own colliders on the ray counts as no ground.
            if (!anyOutside)
            {
                if (dbg)
                {
                    var sb = new System.Text.StringBuilder();
                    sb.Append($"[SurfaceCrawler:{name}] Raycast '{dbgLabel}': только свои коллайдеры ({raw.Length} hits). ");
                    for (int i = 0; i < raw.Length && i < 4; i++)
                        sb.Append($"[{raw[i].collider?.name} d={raw[i].distance:F3}] ");
                    Debug.Log(sb.ToString(), this);
                }
                return false;
            }

            // Example: nearest foreign hit at 0.50 and the default 0.03 make every foreign hit up
            // to 0.53 a candidate.
            float tieBand = minOutside + _probeTieBreakDistance;

            // Стабильность между кадрами на наклоне/у кромки: отдаём предпочтение последнему кадру.
            if (preferCollider != null)
            {
                // Among candidates, last frame's collider wins outright.
                for (int i = 0; i < raw.Length; i++)
                {
                    if (IsOurCollider(raw[i].collider))
                        continue;
                    if (raw[i].distance > tieBand)
                        continue;
                    if (raw[i].collider != preferCollider)
                        continue;
                    hit = raw[i];
                    return true;
                }
            }

            // Otherwise the candidate whose normal best matches the reference wins, e.g. a floor
            // (dot 1 with up) over a wall (dot 0).
            Vector3 refN = referenceNormal.sqrMagnitude > 1e-8f
                ? referenceNormal.normalized
                : Vector3.up;
            // Starts below -1, the lowest possible dot of unit vectors, so the first candidate is
            // always taken.
            float bestAlign = -2f;
            bool anyBestAlign = false;
            for (int i = 0; i < raw.Length; i++)
            {
                if (IsOurCollider(raw[i].collider))
                    continue;
                if (raw[i].distance > tieBand)
                    continue;
                RaycastHit h = raw[i];
                float align = Vector3.Dot(h.normal.normalized, refN);
                if (!anyBestAlign || align > bestAlign)
                {
                    bestAlign = align;
                    hit = h;
                    anyBestAlign = true;
                }
            }

            if (anyBestAlign)
                return true;

            // Запасной: первый «чужой» по общему отсортированному списку.
            for (int i = 0; i < raw.Length; i++)
            {
                if (IsOurCollider(raw[i].collider))
                    continue;
                hit = raw[i];
                return true;
            }

            return false;
        }

        /// <summary>
        /// Sweeps the capsule along the step and clips it at the nearest hit not belonging to this
        /// crawler or its current ground.
        /// </summary>
        private void ClampDeltaByCapsuleSweep(Vector3 delta, out Vector3 allowedDelta, out RaycastHit? blockingHit)
        {
            blockingHit = null;
            allowedDelta = delta;
            if (_capsule == null || delta.sqrMagnitude < 1e-10f)
                return;

            float moveMag = delta.magnitude;
            Vector3 dir = delta / moveMag;

            // Called only after the null check above, since it reads _capsule directly.
            GetWorldCapsuleForSweep(out Vector3 p0, out Vector3 p1, out float radius);

            // Капсула обычно стоит в «полу»; first hit по маске = сам пол → minDist≈0 и весь dir отбрасывается.
            Vector3 slideNormal = _smoothedNormal.sqrMagnitude > 1e-8f
                ? _smoothedNormal.normalized * _sweepLiftFromSurface
                : Vector3.up * _sweepLiftFromSurface;
            // Lifting both ends off the surface keeps the sweep from hitting the ground under the
            // crawler.
            p0 += slideNormal;
            p1 += slideNormal;

            RaycastHit[] all = Physics.CapsuleCastAll(
                p0, p1, radius, dir, moveMag,
                _blockLayers, QueryTriggerInteraction.Ignore);

            // Counters are refreshed each sweep for the debug line in FixedUpdate.
            _dbgLastSweepHitCount = all.Length;
            _dbgLastBlockingHits = 0;

            float minDist = moveMag;
            RaycastHit nearestChosen = default;
            bool haveChosen = false;

            for (int i = 0; i < all.Length; i++)
            {
                RaycastHit h = all[i];
                if (IsOurCollider(h.collider))
                    continue;
                // The current ground is never treated as an obstacle.
                if (_probeGroundCollider != null && h.collider == _probeGroundCollider)
                    continue;
                _dbgLastBlockingHits++;
                if (h.distance < minDist)
                {
                    minDist = h.distance;
                    nearestChosen = h;
                    haveChosen = true;
                }
            }

            _dbgLastSweepMinDist = minDist;

            // Skin is subtracted only for a real hit short of the full step. Example: step 0.009,
            // hit at 0.006 gives max(0, 0.006 - 0.02) = 0, a full stop.
            if (minDist + 1e-5f < moveMag)
            {
                if (haveChosen)
                    blockingHit = nearestChosen;
                minDist = Mathf.Max(0f, minDist - _skinWidth);
            }

            // With no hit, minDist is still the step length and the full step is returned.
            allowedDelta = dir * minDist;
        }

        private bool IsWallLike(Vector3 surfaceNormal)
        {
            // Absolute value makes ceilings and floors alike; defaults treat faces within about
            // 56.6 degrees of vertical as walls.
            return Mathf.Abs(Vector3.Dot(surfaceNormal.normalized, Vector3.up)) < _wallMaxPlaneDotUp;
        }

        private bool IsFloorLike(Vector3 surfaceNormal)
        {
            // With the defaults, faces whose |dot| lies in [0.55, 0.62) are neither wall-like nor
            // floor-like.
            return Mathf.Abs(Vector3.Dot(surfaceNormal.normalized, Vector3.up)) >= _floorMinDotUp;
        }

        /// <summary>
        /// Up projected onto the surface plane; false on horizontal faces where that projection
        /// vanishes.
        /// </summary>
        private bool TryGetUpAlongSurface(Vector3 surfaceNormal, out Vector3 upAlongSurface)
        {
            upAlongSurface = Vector3.ProjectOnPlane(Vector3.up, surfaceNormal);
            if (upAlongSurface.sqrMagnitude < 1e-6f)
                return false;

            upAlongSurface.Normalize();
            return true;
        }

        /// <summary>
        /// Example: heading straight along the wall with bias 0.28 tilts the result about 15.6
        /// degrees downward.
        /// </summary>
        private void ApplyWallDescendBias(ref Vector3 tangent)
        {
            if (_wallDescendBias <= 0f)
                return;

            Vector3 downAlong = Vector3.ProjectOnPlane(Vector3.down, _smoothedNormal);
            if (downAlong.sqrMagnitude < 1e-8f)
                return;

            downAlong.Normalize();
            tangent = (tangent + downAlong * _wallDescendBias).normalized;
        }

        /// <summary>
        /// Looks for an upward-facing face just above the crawler while it climbs a wall; three
        /// rays start above and slightly behind the wall face and shoot straight down.
        /// </summary>
        private bool TryFindHorizontalLedge(Vector3 wallNormal, Vector3 wallTangent, out RaycastHit bestHit)
        {
            bestHit = default;

            Vector3 n = wallNormal.normalized;
            if (!TryGetUpAlongSurface(n, out Vector3 upAlongWall))
                return false;

            // Heading is flattened onto the wall; with none left, straight up the wall is assumed.
            Vector3 dir = Vector3.ProjectOnPlane(wallTangent, n);
            if (dir.sqrMagnitude < 1e-6f)
                dir = upAlongWall;
            else
                dir.Normalize();

            // Кромку ищем только при движении вверх вдоль стены.
            if (Vector3.Dot(dir, upAlongWall) < _wallToTopMinUpDot)
                return false;

            // Horizontal direction along the wall, used to spread the three rays sideways.
            Vector3 lateral = Vector3.Cross(n, Vector3.up);
            if (lateral.sqrMagnitude < 1e-6f)
                lateral = Vector3.Cross(n, Vector3.forward);
            lateral.Normalize();

            // Defaults give a 0.16 m lift, a 0.05 m push into the wall and rays of 0.55 + 0.16 +
            // 0.02 = 0.73 m.
            float probeHeight = Mathf.Max(_wallTopProbeUpOffset, _surfaceOffset + 0.06f);
            float inwardOffset = Mathf.Max(0.01f, _wallTopProbeInwardOffset);
            // Side spread is 70% of the capsule radius, at least 0.025 m.
            float lateralOffset = _capsule != null
                ? Mathf.Max(0.025f, _capsule.radius * 0.7f)
                : 0.05f;

            // Плоскость, упираемая в центр попадания; ближайший хит несёт нормаль кромки.
            Vector3 basePoint = _moveRoot.position + upAlongWall * probeHeight - n * inwardOffset;
            Vector3[] origins = new Vector3[]
            {
                basePoint,
                basePoint + lateral * lateralOffset,
                basePoint - lateral * lateralOffset
            };

            // Feet height is compared in world Y, so the ledge tests assume world up.
            Vector3 feetPosition = _moveRoot.position;
            bool found = false;
            float bestDistance = float.MaxValue;
            float maxDown = _ledgeProbeDistance + probeHeight + _surfaceOffset;

            for (int i = 0; i < origins.Length; i++)
            {
                RaycastHit[] raw = Physics.RaycastAll(
                    origins[i],
                    Vector3.down,
                    maxDown,
                    _surfaceLayers,
                    QueryTriggerInteraction.Ignore);
                if (raw.Length == 0)
                    continue;

                System.Array.Sort(raw, (a, c) => a.distance.CompareTo(c.distance));

                for (int j = 0; j < raw.Length; j++)
                {
                    RaycastHit h = raw[j];
                    if (IsOurCollider(h.collider))
                        continue;

                    // Rejects walls and slopes; the face must point at least this far toward world
                    // up.
                    if (Vector3.Dot(h.normal, Vector3.up) < _ledgeMinNormalDotUp)
                        continue;
                    // Rejects faces more than _ledgeMaxBelowFeet below the feet in world Y.
                    if (h.point.y < feetPosition.y - _ledgeMaxBelowFeet)
                        continue;
                    // The face must lie more than 0.02 m above the feet along the wall, so the
                    // floor the climb started from is skipped.
                    if (Vector3.Dot(h.point - feetPosition, upAlongWall) <= 0.02f)
                        continue;

                    // Each ray contributes only its nearest qualifying hit, and it replaces the
                    // result only when it is closer than the best so far.
                    if (found && h.distance >= bestDistance)
                        break;

                    bestDistance = h.distance;
                    bestHit = h;
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Three vertical rays a short way ahead look for a lower floor-like face; the shallowest
        /// valid drop wins.
        /// </summary>
        private bool TryFindDropBelowAhead(Vector3 floorTangent, out RaycastHit groundHit)
        {
            groundHit = default;

            Vector3 pos = _moveRoot.position;
            Vector3 f = floorTangent.sqrMagnitude > 1e-8f
                ? floorTangent.normalized
                : Vector3.forward;

            // Look-ahead point sits _dropEdgeLookAhead along the heading.
            Vector3 edgeProbe = pos + f * _dropEdgeLookAhead;

            // Sideways axis perpendicular to heading and normal, with world fallbacks when they
            // are parallel.
            Vector3 side = Vector3.Cross(_smoothedNormal, f);
            if (side.sqrMagnitude < 1e-8f)
                side = Vector3.Cross(Vector3.up, f);
            if (side.sqrMagnitude < 1e-8f)
                side = Vector3.right;
            side.Normalize();

            // Side spread is 60% of the capsule radius, at least 0.02 m.
            float lateral = _capsule != null
                ? Mathf.Max(0.02f, _capsule.radius * 0.6f)
                : 0.04f;

            // Плоскости лучей сверху по центру кромки: чей хит ближе под стопой — тот и край пола.
            float dropBaseY = pos.y + _dropDownRayStartHeight;
            // Only the X and Z of the side axis are used; all three rays start at the same world
            // height.
            Vector3[] origins = new Vector3[]
            {
                new Vector3(edgeProbe.x, dropBaseY, edgeProbe.z),
                new Vector3(edgeProbe.x + side.x * lateral, dropBaseY, edgeProbe.z + side.z * lateral),
                new Vector3(edgeProbe.x - side.x * lateral, dropBaseY, edgeProbe.z - side.z * lateral)
            };

            bool found = false;
            float bestDistance = float.MaxValue;
            // Defaults: 2.6 + 0.45 + 0.5 = 3.55 m of ray.
            float maxDown = _maxDropHeight + _dropDownRayStartHeight + 0.5f;

            for (int i = 0; i < origins.Length; i++)
            {
                RaycastHit[] raw = Physics.RaycastAll(
                    origins[i],
                    Vector3.down,
                    maxDown,
                    _surfaceLayers,
                    QueryTriggerInteraction.Ignore);

                if (raw.Length == 0)
                    continue;

                System.Array.Sort(raw, (a, b) => a.distance.CompareTo(b.distance));

                for (int j = 0; j < raw.Length; j++)
                {
                    RaycastHit h = raw[j];
                    if (IsOurCollider(h.collider))
                        continue;
                    // A ray that meets the current ground still has the shelf underfoot, so it
                    // stops there and cannot reach the floor below.
                    if (_probeGroundCollider != null && h.collider == _probeGroundCollider)
                        break;
                    // Only floor-like faces can be landed on; steep faces are passed through to
                    // farther hits.
                    if (!IsFloorLike(h.normal))
                        continue;

                    // Drop is measured in world Y from the feet; higher faces give negative values
                    // and are skipped.
                    float drop = pos.y - h.point.y;
                    if (drop < _minDropHeightToTrigger)
                        continue;
                    if (drop > _maxDropHeight)
                        continue;

                    // Первый луч, вернувший корректный пол:
                    // если обрыв уже не меньше найденного — выход, экономим проверки по тем же трём лучам.
                    if (found && drop >= bestDistance)
                        break;

                    bestDistance = drop;
                    groundHit = h;
                    found = true;
                    break;
                }
            }

            return found;
        }

        /// <summary>
        /// Teleports onto a found surface in one step: the target collider becomes the preferred
        /// ground, then the body snaps from just above the hit point and turns toward the new
        /// normal.
        /// </summary>
        private bool TryApplyLedgeOrDropSnap(RaycastHit surfaceHit, Vector3 tangent, float dt, bool dbg)
        {
            _smoothedNormal = Vector3.Slerp(
                _smoothedNormal,
                surfaceHit.normal,
                1f - Mathf.Exp(-_normalSmooth * dt));
            // Set before snapping so SnapToSurface prefers this collider; it and the blended
            // normal stay changed even when false is returned.
            _probeGroundCollider = surfaceHit.collider;

            // Snap starts from the hit point itself, not the body, so the move covers the whole
            // jump at once.
            Vector3 castOrigin = surfaceHit.point + surfaceHit.normal * _surfaceOffset;
            if (!SnapToSurface(castOrigin, _smoothedNormal, out Vector3 snappedPos, out Vector3 snapNormal))
                return false;

            _smoothedNormal = Vector3.Slerp(
                _smoothedNormal,
                snapNormal,
                1f - Mathf.Exp(-_normalSmooth * dt));

            // Heading flattened onto the new normal, falling back to the body's forward.
            Vector3 orientTangent = Vector3.ProjectOnPlane(tangent, _smoothedNormal);
            if (orientTangent.sqrMagnitude < 1e-8f)
                orientTangent = Vector3.ProjectOnPlane(_moveRoot.forward, _smoothedNormal);
            orientTangent.Normalize();

            Quaternion targetRot = Quaternion.LookRotation(orientTangent, _smoothedNormal);
            Quaternion rot = Quaternion.Slerp(
                _moveRoot.rotation,
                targetRot,
                1f - Mathf.Exp(-_rotationSmooth * dt));

            // Position jumps in full; only rotation is eased.
            ApplyPose(snappedPos, rot);

            if (dbg)
                Debug.Log($"[SurfaceCrawler:{name}] ledge/drop snap → {surfaceHit.collider?.name}", this);

            return true;
        }

        /// <summary>
        /// Example: wall normal (1,0,0) and top normal up give (-1,0,0), pointing over the top away
        /// from the wall face.
        /// </summary>
        private Vector3 BuildSurfaceTransitionTangent(Vector3 fromNormal, Vector3 toNormal, Vector3 fallbackDirection)
        {
            Vector3 tangent = Vector3.ProjectOnPlane(-fromNormal.normalized, toNormal.normalized);
            if (tangent.sqrMagnitude < 1e-8f)
                tangent = Vector3.ProjectOnPlane(fallbackDirection, toNormal.normalized);
            if (tangent.sqrMagnitude < 1e-8f)
                tangent = Vector3.ProjectOnPlane(_moveRoot.forward, toNormal.normalized);
            if (tangent.sqrMagnitude <= 1e-8f)
                return Vector3.forward;

            return tangent.normalized;
        }

        /// <summary>
        /// Builds a heading on the wall from up-along-wall and the blocked floor heading, then adds
        /// a slight downward pull.
        /// </summary>
        private Vector3 BuildClimbTangent(Vector3 wallNormal, Vector3 floorMoveDir)
        {
            Vector3 n = wallNormal.normalized;
            Vector3 floorDir = floorMoveDir.sqrMagnitude > 1e-8f
                ? floorMoveDir.normalized
                : Vector3.forward;

            Vector3 upAlongSurface = Vector3.ProjectOnPlane(Vector3.up, n);
            // Heading straight into the wall projects to zero and falls back to the horizontal
            // along-wall axis.
            Vector3 sideAlongSurface = Vector3.ProjectOnPlane(floorDir, n);
            if (upAlongSurface.sqrMagnitude < 1e-6f)
                upAlongSurface = Vector3.Cross(n, Vector3.forward);
            if (sideAlongSurface.sqrMagnitude < 1e-6f)
                sideAlongSurface = Vector3.Cross(n, Vector3.up);

            upAlongSurface.Normalize();
            sideAlongSurface.Normalize();

            float upBias = Mathf.Clamp01(_climbUpBias);
            // Example: up (0,1,0), side (1,0,0), bias 0.58 give (0.42, 0.58), normalized (0.587,
            // 0.810).
            Vector3 climb = upAlongSurface * upBias + sideAlongSurface * (1f - upBias);
            if (climb.sqrMagnitude < 1e-8f)
                climb = upAlongSurface;
            else
                climb.Normalize();

            // Лёгкий добавочный спуск при упоре в вертикальную стену — потом схватится за пол.
            if (_climbDescendBias > 0f)
            {
                Vector3 down = Vector3.ProjectOnPlane(Vector3.down, n);
                if (down.sqrMagnitude > 1e-8f)
                {
                    down.Normalize();
                    // Continuing the example, adding 0.18 down gives (0.587, 0.630), normalized
                    // (0.682, 0.732), about 47 degrees above horizontal.
                    climb = (climb + down * _climbDescendBias).normalized;
                }
            }

            if (climb.sqrMagnitude <= 1e-8f)
                return upAlongSurface;

            return climb.normalized;
        }

        /// <summary>
        /// Own colliders are those on this transform, on the move root itself, or anywhere below
        /// this transform.
        /// </summary>
        private bool IsOurCollider(Collider c)
        {
            if (c == null)
                return false;

            Transform t = c.transform;
            return t == transform || t == _moveRoot || t.IsChildOf(transform);
        }

        /// <summary>
        /// World endpoints of the capsule's inner segment and its world radius, as CapsuleCastAll
        /// needs.
        /// </summary>
        private void GetWorldCapsuleForSweep(out Vector3 p0, out Vector3 p1, out float radius)
        {
            CapsuleCollider c = _capsule;
            Transform tr = c.transform;
            // Half-length of the inner segment; clamped at zero when height is at most twice the
            // radius, which makes both ends one point.
            float half = Mathf.Max(0f, c.height * 0.5f - c.radius);
            Vector3 axis;
            // direction 0, 1, 2 mean the collider's local X, Y, Z axes.
            switch (c.direction)
            {
                case 0: axis = Vector3.right; break;
                case 1: axis = Vector3.up; break;
                default: axis = Vector3.forward; break;
            }
            Vector3 l0 = c.center - axis * half;
            Vector3 l1 = c.center + axis * half;
            p0 = tr.TransformPoint(l0);
            p1 = tr.TransformPoint(l1);
            Vector3 s = tr.lossyScale;
            // Радиус масштабируем по наибольшей из осей.
            float maxAbs = Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z));
            // Radius uses the largest absolute scale component, so non-uniform scale gives the
            // widest capsule.
            radius = c.radius * maxAbs;
        }

        /// <summary>
        /// Picks a uniformly random heading in the plane of the smoothed normal and schedules the
        /// next change.
        /// </summary>
        private void PickWanderDirection()
        {
            ScheduleNextWander();

            float angle = Random.Range(0f, Mathf.PI * 2f);
            // On flat ground the normal is near up and this cross product vanishes; the threshold
            // 0.0001 on squared length switches to forward when they are within about 0.57
            // degrees.
            Vector3 tangent = Vector3.Cross(_smoothedNormal, Vector3.up);
            if (tangent.sqrMagnitude < 0.0001f)
                tangent = Vector3.Cross(_smoothedNormal, Vector3.forward);
            tangent.Normalize();
            // Second axis of the plane basis, perpendicular to both the normal and the first axis.
            Vector3 bitangent = Vector3.Cross(_smoothedNormal, tangent).normalized;

            _wanderTangent = (Mathf.Cos(angle) * tangent + Mathf.Sin(angle) * bitangent).normalized;
        }

        private void ScheduleNextWander()
        {
            // Time.time based, so scaled time and pauses stretch the interval.
            _nextWanderTime = Time.time + Random.Range(_wanderIntervalMin, _wanderIntervalMax);
        }

        /// <summary>
        /// Kinematic bodies move through MovePosition and MoveRotation; without a Rigidbody, or
        /// with a non-kinematic one, the transform is set directly.
        /// </summary>
        private void ApplyPose(Vector3 position, Quaternion rotation)
        {
            if (_rigidbody != null && _rigidbody.isKinematic)
            {
                _rigidbody.MovePosition(position);
                _rigidbody.MoveRotation(rotation);
                return;
            }

            _moveRoot.SetPositionAndRotation(position, rotation);
        }
    }
}
