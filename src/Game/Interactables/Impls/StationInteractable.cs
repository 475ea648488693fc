using System.Collections.Generic;
using Core.IdMapping;
using Db.Currencies;
using Db.DishMenu;
using Db.Stations;
using Game.Interactables.Data;
using Game.Characters.Interfaces;
using Game.Core.Uids;
using Game.PlayerHeldItem;
using Game.Stations;
using UnityEngine;
using Zenject;
using Cysharp.Threading.Tasks;
using System.Threading.Tasks;

namespace Game.Interactables.Impls
{
    /// <summary>
    /// Станции - верстаки, крафты, столы
    /// </summary>
    public class StationInteractable : ABaseInteractable
    {
        /// <summary>
        /// Static, so every station in the process shares it; entries are added in Start and
        /// removed in OnDestroy, keyed by the IStation instance from the adapter.
        /// </summary>
        private static readonly Dictionary<IStation, StationInteractable> _stationRegistry = new();
        /// <summary>
        /// Holds IsInteractable values set before the station's controller ran Start; Start applies
        /// the value once and drops the entry.
        /// </summary>
        private static readonly Dictionary<IStation, bool> _pendingInteractableStates = new();

        [Header("Визуальные состояния")] 
        [Tooltip("Визуал активного состояния (Открыто/Готово)")]
        [SerializeField] private GameObject stateOnVisual;

        [Tooltip("Визуал неактивного состояния (Закрыто/Пусто)")]
        [SerializeField] private GameObject stateOffVisual;

        [Header("Уникальный идентификатор экземпляра (для объектов сцены/префабов)")]
        [SerializeField] private string persistentId;
        
        private IStation _station;
        private EStationType _stationType;
        private Component _cachedView;

        [Inject] private StationUnityAdapter _stationAdapter;
        [Inject] private IStationsBase _stationsBase;
        [Inject] private IDishMenuBase _dishMenuBase;
        [Inject] private ICurrenciesBase _currenciesBase;
        [Inject] private IPlayerHeldItemService _playerHeldItemService;

        public IStation Station => _station;
        public EStationType StationType => _stationType;

        /// <summary>
        /// Возвращает уникальный uid для заказов на станции.
        /// Формат: "{baseUid}_{persistentId}" - добавляет уникальный идентификатор экземпляра.
        /// </summary>
        /// <returns>Уникальный uid-строка для этой станции</returns>
        public string GetOrderUniqueIdString()
        {
            // A non-empty persistentId keeps the order uid the same across sessions, e.g.
            // "cutting_board_" plus the GUID.
            if (!string.IsNullOrEmpty(persistentId))
            {
                return $"{Uid}_{persistentId}";
            }
            else
            {
                // Если persistentId нет - используем GetInstanceID() как fallback,
                // но предупреждаем, что сгенерируй GUID для стабильности заказов между сессиями
                Debug.LogWarning($"[StationInteractable] persistentId пустой на '{name}' (uid='{Uid}'). Сгенерируй через контекстное меню 'UID/Generate PersistentId (GUID)'. Пока используется GetInstanceID() => uid будет нестабильным между запусками.", this);
                // The instance id changes between runs, so orders keyed by this uid do not carry
                // over to the next session.
                return $"{Uid}_{gameObject.GetInstanceID()}";
            }
        }

        protected override void Awake()
        {
            base.Awake();
            InteractableType = EInteractableType.Station;
        }

        private void Start()
        {
            // Устанавливаем UID для Station, используя Uid из StationInteractable
            var uid = UidMappingService.GetOrCreateUid(Uid); // Преобразуем string (Uid) в Uid
            // A station missing from the base falls back to the enum's default type, which turns
            // off the type-specific visuals and hints.
            var stationVo = _stationsBase.GetStation(uid);
            _stationType = stationVo?.type ?? default(EStationType); // Дефолтный тип, если не найден в базе

            // Для визуальных станций заказов создаем уникальный uid-строку на основе префаба
            // /scene UID (например, "cutting_board") хотим через класс StationInteractable получить/(сохранить)
            // Для не визуальных станций используем общий uid как было изначально
            Uid stationUid;
            // Order stations get a per-instance uid so several scene copies of one prefab uid each
            // get their own station model; other types share the base uid.
            if (_stationType == EStationType.Order)
            {
                // Для станций заказов используем GetOrderUniqueIdString() для уникальной идентификации
                var orderUidString = GetOrderUniqueIdString();
                stationUid = UidMappingService.GetOrCreateUid(orderUidString);
            }
            else
            {
                stationUid = uid;
            }

            // Must come before CacheViewComponent and registration, because both need _station and
            // _stationType.
            _station = _stationAdapter.GetStation(stationUid);
            
            // Кешируем компоненты визуала
            CacheViewComponent();
            
            // Регистрируем станцию и её InteractableController для последующего поиска
            _stationRegistry[_station] = this;
            
            // Применяем корректное отложенное состояние IsInteractable, если было сохранено в буфере "pending"
            // Это нужно, например, для станций заказов, которые могли получить состояние,
            // когда их контроллер ещё не был зарегистрирован (на старте сцены / при создании заказа)
            if (_pendingInteractableStates.TryGetValue(_station, out var pendingValue))
            {
                // Applied after registration, so a SetInteractableState call from here on goes
                // straight to the controller and the pending entry is not refilled.
                IsInteractable = pendingValue;
                _pendingInteractableStates.Remove(_station);
            }
            
            // Скрываем/показываем визуал станции на основе текущего состояния
            // ВАЖНО: подписываемся ПОСЛЕ регистрации, чтобы не было проблем при быстрой смене состояний
            _station.OnStateChanged += OnStationStateChanged;
            
            // Первоначальное обновление визуала
            UpdateStationVisual(GetStationVisualState(_station.State));

            Debug.Log($"[{nameof(StationInteractable)}] Станция {Name} инициализирована (Тип: {_stationType})");
        }

        protected override async Task<bool> OnInteract(InteractionData interactionData, ICharacter character)
        {
            Debug.Log($"[{nameof(StationInteractable)}] Специфичная логика станции для {character.Type}");
            
            // Yields one frame so the method stays asynchronous; the station logic itself runs in
            // the station type handlers.
            await UniTask.Yield();
            return true;
        }

        /// <summary>
        /// Переопределяем HintText для станций: показываем "Возьми в руку X, чтобы взять блюдо Y"
        /// когда у станции есть выход заказа и игрок не держит нужную посуду.
        /// </summary>
        public override string GetInteractionHint()
        {
            var hint = GetTakeDishHint();
            if (!string.IsNullOrEmpty(hint))
                return hint;
            return base.GetInteractionHint();
        }
        
        /// <summary>
        /// Возвращает подсказку "Возьми в руку X, чтобы взять блюдо Y" для станции с выходом заказа,
        /// если игрок не держит нужную посуду. Иначе null.
        /// </summary>
        private string GetTakeDishHint()
        {
            // Only Cooking stations with a non-empty output get the container hint; a null station
            // or state gives no hint.
            if (_stationType != EStationType.Cooking || _station?.State?.Output == null || _station.State.Output.Count == 0)
                return null;
            
            DishVo dish = null;
            // The first output entry with a positive count and a known dish decides the hint;
            // dictionary order decides when several qualify.
            foreach (var kvp in _station.State.Output)
            {
                if (kvp.Value > 0)
                {
                    var candidate = _dishMenuBase.GetDishByCurrencyId(kvp.Key);
                    if (candidate != null && candidate.id != Game.Core.Uids.Uid.Empty)
                    {
                        dish = candidate;
                        break;
                    }
                }
            }
            
            // A dish needing no container never gets a hint.
            if (dish == null || dish.resNeedToTake == Game.Core.Uids.Uid.Empty)
                return null;
            
            if (_playerHeldItemService != null && _playerHeldItemService.HasHeldItem)
            {
                var heldItem = _playerHeldItemService.HeldItem;
                if (heldItem.HasValue)
                {
                    var amount = heldItem.Value;
                    // Holding the right container with a positive amount clears the hint.
                    if (amount.Uid == dish.resNeedToTake && amount.Value > 0)
                        return null;
                }
            }
            
            if (_currenciesBase != null && _currenciesBase.TryGetCurrency(dish.resNeedToTake, out var currencyVo))
            {
                // displayName comes first, then currencyName; if both are blank the generic text
                // below is used.
                var containerName = string.IsNullOrWhiteSpace(currencyVo.displayName) ? currencyVo.currencyName : currencyVo.displayName;
                if (!string.IsNullOrWhiteSpace(containerName))
                    return $"Возьми в руку посуду {containerName}, чтобы взять блюдо";
            }
            return "Возьми в руку нужную посуду, чтобы взять блюдо";
        }

        private void OnDestroy()
        {
            if (_station != null)
            {
                // Unsubscribing and removing both entries keeps the static dictionaries from
                // holding a destroyed controller or a stale pending state.
                _station.OnStateChanged -= OnStationStateChanged;
                _stationRegistry.Remove(_station);
                _pendingInteractableStates.Remove(_station);
            }
        }
        
        /// <summary>
        /// Обработчик изменения состояния станции
        /// </summary>
        private void OnStationStateChanged(StationState state)
        {
            Debug.Log($"[{nameof(StationInteractable)}] OnStationStateChanged вызван для станции {Name}, тип: {_stationType}, HasVacuum: {state.HasVacuum}");
            bool isStateOn = GetStationVisualState(state);
            Debug.Log($"[{nameof(StationInteractable)}] Визуальное состояние: {isStateOn}, stateOnVisual: {(stateOnVisual != null ? stateOnVisual.name : "null")}");
            UpdateStationVisual(isStateOn);
        }
        
        /// <summary>
        /// Определяет визуальное состояние станции на основе её типа и текущего состояния
        /// </summary>
        private bool GetStationVisualState(StationState state)
        {
            // Maps station state to the on/off visual; Order and unknown types always show the off
            // visual.
            switch (_stationType)
            {
                case EStationType.Cooking:
                    // Для готовки: состояние ON когда не готовится и есть выход (готово)
                    return !state.IsProcessing && state.Output.Count > 0;
                    
                case EStationType.EntityState:
                    // Для трупа: состояние ON когда готовится (труп сохраняется)
                    return state.IsProcessing;
                    
                case EStationType.MeatProcessing:
                    // Для обработки мяса: состояние ON когда есть вакуум в выходе
                    return state.HasVacuum;
                
                default:
                    // По умолчанию: состояние OFF
                    return false;
            }
        }
        
        /// <summary>
        /// Обновляет визуал станции, скрывая/показывая объекты состояния.
        /// </summary>
        private void UpdateStationVisual(bool isStateOn)
        {
            if (stateOnVisual != null)
            {
                stateOnVisual.SetActive(isStateOn);
            }
            
            if (stateOffVisual != null)
            {
                stateOffVisual.SetActive(!isStateOn);
            }
        }
        
        /// <summary>
        /// Кеширует компоненты визуала станции для эффективного доступа
        /// </summary>
        private void CacheViewComponent()
        {
            if (_stationType == EStationType.Order)
            {
                // Only Order stations cache a view; for other types GetStationView always returns
                // null.
                _cachedView = GetComponent<OrderStationView>();
                if (_cachedView == null)
                {
                    // The true argument also searches inactive children.
                    _cachedView = GetComponentInChildren<OrderStationView>(true);
                    if (_cachedView == null)
                    {
                        Debug.LogWarning($"[StationInteractable] OrderStationView не найден на станции {Name}");
                    }
                }
            }
        }
        
        /// <summary>
        /// Получает компонент визуала станции по типу.
        /// </summary>
        public T GetStationView<T>() where T : Component
        {
            // Returns null when the cached view is missing or not of type T.
            return _cachedView as T;
        }
        
        /// <summary>
        /// Находит StationInteractable по IStation
        /// </summary>
        public static StationInteractable GetByStation(IStation station)
        {
            if (station == null)
                return null;
            
            // Returns null until the station's controller has run Start, and again after it is
            // destroyed.
            return _stationRegistry.TryGetValue(station, out var controller) ? controller : null;
        }
        
        /// <summary>
        /// Устанавливает состояние IsInteractable контроллера по IStation
        /// </summary>
        public static void SetInteractableState(IStation station, bool isInteractable)
        {
            if (station == null)
                return;
            
            // Если контроллер уже зарегистрирован — сразу меняем его состояние
            if (_stationRegistry.TryGetValue(station, out var controller))
            {
                // The registered controller's value wins; nothing is added to the pending buffer.
                controller.IsInteractable = isInteractable;
            }
            else
            {
                // Контроллер ещё не зарегистрирован: сохраняем состояние и применим его в Start после регистрации.
                // Это критично для станций заказов, которые могут «выключить» кнопку до первого Start или в момент регистрации контроллера,
                // иначе интерактор мог бы стать интерактивным ещё до того, как заказ появится в очереди.
                _pendingInteractableStates[station] = isInteractable;
            }
        }
        
        /// <summary>
        /// Получает все InteractableController для станций определенного типа
        /// </summary>
        public static List<StationInteractable> GetAllOfType(EStationType stationType, IStationsBase stationsBase = null)
        {
            var result = new List<StationInteractable>();
            // Includes inactive objects and scans the whole scene on each call, so it costs more
            // than a registry lookup.
            var allControllers = FindObjectsOfType<StationInteractable>(true);
            
            foreach (var controller in allControllers)
            {
                EStationType controllerType;
                
                // Используем StationType из контроллера, если он уже инициализирован
                if (controller.Station != null)
                {
                    // Station is set only in Start, so this branch covers controllers that have
                    // already started.
                    controllerType = controller.StationType;
                }
                else if (stationsBase != null && !string.IsNullOrEmpty(controller.Uid))
                {
                    // Иначе получаем из базы данных
                    var uid = UidMappingService.GetOrCreateUid(controller.Uid);
                    var station = stationsBase.GetStation(uid);
                    // Station types read from the base may differ from the runtime type, since an
                    // Order station's runtime model uses a different uid.
                    controllerType = station?.type ?? default(EStationType);
                }
                else
                {
                    // Unstarted controllers are skipped unless a base is given and the controller
                    // has a uid.
                    continue;
                }
                
                if (controllerType == stationType)
                {
                    result.Add(controller);
                }
            }
            
            return result;
        }
    }
}
