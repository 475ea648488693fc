using Db.AI.Residents;
using System.Linq;
using Unity.Behavior;
using Unity.Properties;
using UnityEngine;
using UnityEngine.AI;
using Game.AI.Extensions;
using UnityEngine.Profiling;
using Action = Unity.Behavior.Action;
using Random = UnityEngine.Random;

namespace Game.AI.Behaviors.Actions
{
    [System.Serializable]
    [GeneratePropertyBag]
    [NodeDescription(name: "TmNavigateToTargetAction", story: "[Agent] navigates to closest Target from [AiData]", category: "Action/TM/Navigation", id: "d00b4df330f67fa011aa63cf0abb0660")]
    public class TmNavigateToTargetAction : Action
    {
        [SerializeReference] public BlackboardVariable<GameObject> Agent;
        [SerializeReference] public BlackboardVariable<AResidentAIData> AiData;
        /// <summary>
        /// Also written to the animator parameter at start, and re-read every tick for direct
        /// movement.
        /// </summary>
        [SerializeReference] public BlackboardVariable<float> Speed = new (1);
        /// <summary>
        /// Arrival radius before the collider offset is added. For example, 0.2 plus a collider
        /// extent of 0.3 ends the node at 0.5.
        /// </summary>
        [SerializeReference] public BlackboardVariable<float> DistanceThreshold = new (0.2f);
        [SerializeReference] public BlackboardVariable<string> AnimatorSpeedParam = new("MoveMotion");
        /// <summary>
        /// Used only by direct movement. Inside this distance speed drops linearly; a value of 0 or
        /// less turns slowing off.
        /// </summary>
        [SerializeReference] public BlackboardVariable<float> SlowDownDistance = new (1);

        private NavMeshAgent _navMeshAgent;
        private Animator _animator;
        /// <summary>
        /// The agent's stoppingDistance before this node changed it. OnEnd puts it back.
        /// </summary>
        private float _previousStoppingDistance;
        private Vector3 _lastTargetPosition;
        private Vector3 _colliderAdjustedTargetPosition;
        private float _colliderOffset;
        private GameObject _target;
        private GameObject _playerObject;

        protected override Status OnStart()
        {
            // Кешируем игрока для последующего вычисления стороны. Лучше задать через Blackboard, но для простоты берём по тегу.
            _playerObject = GameObject.FindWithTag("Player");

            _target = GetClosestTarget() ;
            if (_target == null)
            {
                 Debug.LogError($"[TmNavigateToTargetAction] Target could not be found]");
                return Status.Failure;
            }
            if (Agent.Value == null || _target == null)
            {
                return Status.Failure;
            }
            // Initialize can already return Success when the agent starts in range, ending the
            // node without any OnUpdate.
            return Initialize();
        }

        private GameObject GetClosestTarget()
        {
            if (AiData == null || AiData.Value == null)
            {
                return null;
            }

            // Гарантируем, что список точек укрытия актуален
            var aResidentAIData = AiData.Value;
            if (aResidentAIData != null)
            {
                aResidentAIData.InitializeShelterPoints();
            }

            var points = AiData.Value.shelterPoints;
            if (points == null || points.Count == 0)
            {
                Debug.LogWarning("[TmNavigateToTargetAction] Список точек укрытия пуст. Убедитесь, что на сцене есть компоненты ShelterPoint и они инициализированы в AResidentAIData.");
                return null;
            }
            // 2. Проверяем, что у нас есть ссылка на агента в Blackboard
            if (Agent == null || Agent.Value == null)
            {
                return null;
            }
            
            // 3. Текущая позиция агента (игнорируём Y для горизонтальных вычислений)
            var agentPos = Agent.Value.transform.position;
            // Heights are zeroed so distances and side tests compare only horizontal positions.
            agentPos.y = 0f;

            // 4. Вычисляем позицию игрока (если найден) для проверки «одной стороны»
            var hasPlayer = _playerObject != null;
            var playerPos = Vector3.zero;
            var axis = Vector3.zero;
            var playerOffset = 0f;

            if (hasPlayer)
            {
                playerPos = _playerObject.transform.position;
                playerPos.y = 0f;

                // Линия, проходящая через агента и игрока
                var v = agentPos - playerPos;
                // 0.0001 is a squared length, which means agent and player are within 0.01 units
                // horizontally.
                if (v.sqrMagnitude < 0.0001f)
                {
                    // Агент рядом с игроком — нет чётко определённой стороны, делаем фолбэк на ближайшую точку
                    hasPlayer = false;
                }
                else
                {
                    // Ось вдоль линии агент–игрок (в плоскости X/Z)
                    axis = v.normalized;
                    
                    // Вектор от агента к игроку
                    var toPlayer = playerPos - agentPos;
                    
                    // Смещение игрока вдоль оси (скалярное произведение с осью)
                    playerOffset = Vector3.Dot(axis, toPlayer);
                }
            }

            // 6. Теперь выбираем лучшую точку среди тех, что на «правильной» стороне
            var bestSideDist = Mathf.Infinity;
            // Squared distances keep the same ordering as real distances without taking a square
            // root.
            var bestSideTrans = (Transform)null;
            var fallbackDist = Mathf.Infinity;
            var fallbackTrans = (Transform)null;

            // Сначала ищем среди точек на противоположной стороне (если есть игрок)
            foreach (var t in points)
            {
                // Unity's == null also catches destroyed Transforms still held in the list.
                if (t == null)
                {
                    continue;
                }
                
                // Позиция точки
                var pos = t.position;
                pos.y = 0f;

                // Квадрат дистанции от агента до точки
                var sqrDist = (pos - agentPos).sqrMagnitude;

                // Проверяем сторону, если знаем игрока
                if (hasPlayer)
                {
                    var v2 = pos - agentPos;
                    var offsetPoint = Vector3.Dot(axis, v2);

                    if (Mathf.Abs(offsetPoint) < 0.01f)
                    {
                        // Точка почти на линии — используем как фолбэк
                        if (sqrDist < fallbackDist)
                        {
                            fallbackDist = sqrDist;
                            fallbackTrans = t;
                        }
                        continue;
                    }
                    // Если точка на другой стороне от игрока, должна быть самой близкой из таких
                    if (playerOffset * offsetPoint < 0f)
                    {
                        {
                            // Точка на другой стороне — лучшую выбираем по дистанции
                            if (sqrDist < bestSideDist)
                            {
                                bestSideDist = sqrDist;
                                bestSideTrans = t;
                            }
                        }
                        continue;
                    }
                }

                // Если нет игрока — просто выбираем самую близкую точку
                // Если есть игрок, но точка по ту же сторону — тоже оцениваем,
                // но будем также учитывать фолбэк, если не найдётся по противоположной
                if (sqrDist < fallbackDist)
                {
                    fallbackDist = sqrDist;
                    fallbackTrans = t;
                }
            }

            // 7. Выбор итогового трансформа
            {
                // A point from the preferred side wins even when a fallback point is nearer.
                var chosen = bestSideTrans ?? fallbackTrans;

                // Если почему-то ничего не нашли, просто возвращаем null — ноду рассчитываем как провал
                if (chosen == null)
                {
                    return null;
                }

                // Возвращаем объект, чтобы дальнейший код работал как раньше с GameObject
                return chosen.gameObject;
            }
        }

        protected override Status OnUpdate()
        {
            if (Agent.Value == null || _target == null)
            {
                return Status.Failure;
            }

            // Обновляем цель только если она изменилась
            var targetChanged = !Mathf.Approximately(_lastTargetPosition.x, _target.transform.position.x) ||
                                 !Mathf.Approximately(_lastTargetPosition.y, _target.transform.position.y) ||
                                 !Mathf.Approximately(_lastTargetPosition.z, _target.transform.position.z);

            if (targetChanged)
            {
                _lastTargetPosition = _target.transform.position;
                _colliderAdjustedTargetPosition = GetPositionColliderAdjusted();
            }

            // Measured to the collider-adjusted point, so a large target collider ends the node at
            // its surface rather than its centre.
            var distanceXZ = GetDistanceXZ();

            // Same arrival rule as in Initialize. It is checked before moving, so the node ends on
            // the tick the agent comes into range, in either movement mode.
            if (distanceXZ <= DistanceThreshold + _colliderOffset)
            {
                return Status.Success;
            }
            if (_navMeshAgent != null && _navMeshAgent.TryEnsureOnNavMesh())
            {
                // Используем NavMeshAgent только если можем гарантированно поставить его на NavMesh
                if (targetChanged || (!_navMeshAgent.hasPath && !_navMeshAgent.pathPending))
                {
                    // Re-issued when the target has moved since the last tick or no path is set.
                    _navMeshAgent.SetDestination(_colliderAdjustedTargetPosition);
                }


                // The agent's stoppingDistance was set to the same radius in Initialize, so this
                // test and the XZ test above agree on the range.
                if (IsNavigationComplete(agent: _navMeshAgent))
                {
                    return Status.Success;
                }
            }
            else
            {
                // Fallback: двигаем к цели без NavMeshAgent

            // Устанавливаем базовую скорость
            float currentSpeed = Speed;

            // Замедляемся только в последние SlowDownDistance
            if (SlowDownDistance > 0 && distanceXZ < SlowDownDistance)
            {
                // linear interpolation: at distance=0 => speed=0; at distance=SlowDownDistance => speed=Speed
                float factor = distanceXZ / SlowDownDistance;
                // Example: Speed 2, SlowDownDistance 1 and distance 0.25 give factor 0.25 and
                // speed 0.5. The 0.1 floor keeps the agent moving until the threshold is reached.
                currentSpeed = Mathf.Max(0.1f, Speed * factor);  // не даем совсем упасть в 0
            }

            Vector3 currentPosition = Agent.Value.transform.position;
            Vector3 direction = (_colliderAdjustedTargetPosition - currentPosition);
            // Height is ignored, so the transform slides horizontally at its current y with no
            // ground following.
            direction.y = 0f;
            direction.Normalize();

            // Двигаем с учетом профиля скорости
            currentPosition += direction * (currentSpeed * Time.deltaTime);
            Agent.Value.transform.position = currentPosition;
            Agent.Value.transform.forward = direction;

            }

            return Status.Running;
        }

        private bool IsNavigationComplete(NavMeshAgent agent)
        {
            // remainingDistance is trusted only once pathPending is false.
            return agent != null && agent.TryEnsureOnNavMesh() && !agent.pathPending && agent.remainingDistance <= agent.stoppingDistance;
        }

        protected override void OnEnd()
        {
            if (_animator != null)
            {
                // Runs however the node ends, so the movement animation parameter always returns
                // to 0.
                _animator.SetFloat(name: AnimatorSpeedParam, 0f);
            }
            var gameObject = Agent?.Value;
            if (gameObject != null && _target != null)
            {
                // LookAt aims at the full target position, so the agent tilts when the two heights
                // differ.
                gameObject.transform.LookAt(_target.transform, Vector3.up);
            }
            if (_navMeshAgent != null)
            {
                // Попытка сбросить путь в NavMesh, если агент всё ещё на NavMesh
                if (_navMeshAgent.isOnNavMesh)
                {
                    _navMeshAgent.ResetPath();
                }

                _navMeshAgent.stoppingDistance = _previousStoppingDistance;
            }

            // Cached references are dropped here; Initialize fetches them again on the next start.
            _navMeshAgent = null;
            _animator = null;
            _playerObject = null;
        }

        protected override void OnDeserialize()
        {
            _playerObject = GameObject.FindWithTag("Player");
            _target = GetClosestTarget();
            if (_target == null)
            {
                return;
            }
            Initialize();
        }

        private Status Initialize()
        {
            // Seeded so the change test in OnUpdate fires only once the target actually moves.
            _lastTargetPosition = _target.transform.position;
            _colliderAdjustedTargetPosition = GetPositionColliderAdjusted();

            // Вычисляем горизонтальный «радиус» зоны триггера агента
            _colliderOffset = 0f;
            var agentCollider = Agent.Value.GetComponentInChildren<Collider>();
            if (agentCollider != null)
            {
                var agentColliderSize = agentCollider.bounds.extents;
                // Предполагаем, что по горизонтали зона будет максимум по X и Z
                _colliderOffset += Mathf.Max(agentColliderSize.x, agentColliderSize.z);
            }

            var distanceXZ = GetDistanceXZ();

            // Если мы уже достаточно близко, сразу возвращаем Success
            if (distanceXZ <= DistanceThreshold + _colliderOffset)
            {
                return Status.Success;
            }

            // Animator and NavMeshAgent are fetched only after the range check. After an early
            // Success both stay null, and OnEnd restores nothing.
            _animator = Agent.Value.GetComponentInChildren<Animator>();
            if (_animator != null)
            {
                _animator.SetFloat(AnimatorSpeedParam, Speed);
            }

            _navMeshAgent = Agent.Value.GetComponentInChildren<NavMeshAgent>();
            if (_navMeshAgent != null)
            {
                // Сброс предыдущего пути, только если агент на NavMesh — иначе получим предупреждения
                if (_navMeshAgent.isOnNavMesh)
                {
                    _navMeshAgent.ResetPath();
                }

                // Applied once per start, so later changes to Speed reach only direct movement.
                _navMeshAgent.speed = Speed;
                _previousStoppingDistance = _navMeshAgent.stoppingDistance;
                // Matches the node's arrival radius, so the agent stops where the node succeeds.
                _navMeshAgent.stoppingDistance = DistanceThreshold + _colliderOffset;

                // Старт навигации только если можем гарантированно поставить агента на NavMesh
                 if (_navMeshAgent.TryEnsureOnNavMesh())
                {
                     _navMeshAgent.SetDestination(_colliderAdjustedTargetPosition);
                }
            }

            return Status.Running;
        }

        private Vector3 GetPositionColliderAdjusted()
        {
            // Only a collider on the target object itself counts, not one on its children, and a
            // disabled collider is ignored.
            var collider = _target.GetComponent<Collider>();
            if (collider == null || !collider.enabled)
            {
                return _target.transform.position;
            }
            // Возвращаем ближайшую точку границ коллайдера
            return collider.ClosestPoint(Agent.Value.transform.position);
        }

        /// <summary>
        /// Возвращает расстояние только в плоскости XZ (без учета высоты).
        /// </summary>
        private float GetDistanceXZ()
        {
            // The agent's y is replaced by the target's y, so height drops out. For example, agent
            // (0, 5, 0) and target (3, 0, 4) give 5.
            return Vector3.Distance(new Vector3(Agent.Value.transform.position.x, _colliderAdjustedTargetPosition.y, Agent.Value.transform.position.z), _colliderAdjustedTargetPosition);
        }
    }
}
