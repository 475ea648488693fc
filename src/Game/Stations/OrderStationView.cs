using Game.Currency;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Stations
{
    /// <summary>
    /// MonoBehaviour для вида станции заказов (точка, где подходит посетитель)
    /// </summary>
    public class OrderStationView : MonoBehaviour
    {
        /// <summary>
        /// Both points are optional; every accessor below falls back to this object's own transform
        /// when one is unassigned.
        /// </summary>
        [Header("Точки трансформации")]
        [Tooltip("Точка, к которой подходит посетитель")]
        [SerializeField] private Transform visitorSeatPoint;

        [Tooltip("Точка спавна блюда на столе")]
        [SerializeField] private Transform dishSpawnPoint;

        [Header("UI заказа")]
        [Tooltip("GameObject с Canvas и Image для иконки заказа")]
        [SerializeField] private GameObject orderIconUI;

        /// <summary>
        /// The order icon and the hourglass share the orderIconUI container, so each Show method
        /// turns the other icon off.
        /// </summary>
        [SerializeField] private GameObject hourglassIcon;

        [Tooltip("Image компонент для отображения иконки блюда")]
        [SerializeField] private Image orderIconImage;

        [SerializeField] private Image timerIconImage;

        // Дом-специфичные точки для клиентов-домов
        // Таверна - глобальная точка входа/выхода из TavernEntranceController и TavernExitTrigger
        private Transform _tavernEntrancePoint;
        /// <summary>
        /// Both tavern points are filled only in Awake from a scene search; if none is found, the
        /// accessors fall back to this station's transform.
        /// </summary>
        private Transform _tavernExitPoint;

        /// <summary>
        /// Текущий визуал посетителя на станции
        /// </summary>
        public Characters.Visitors.VisitorView CurrentVisitor { get; private set; }

        /// <summary>
        /// Текущий блюдо на столе
        /// </summary>
        public GameObject CurrentDish { get; private set; }

        /// <summary>
        /// Точка, где должен сидеть посетитель
        /// </summary>
        public Vector3 VisitorSeatPosition => visitorSeatPoint != null
            ? visitorSeatPoint.position
            : transform.position;

        /// <summary>
        /// Unlike the other accessors, this one uses ??, which skips Unity's overloaded null check;
        /// an unassigned serialized field falls back to transform, but a destroyed Transform is
        /// returned as is.
        /// </summary>
        public Transform VisitorSeatPoint => visitorSeatPoint ?? transform;

        /// <summary>
        /// Точка, где спавнится блюдо
        /// </summary>
        public Transform DishSpawnPosition => dishSpawnPoint != null
            ? dishSpawnPoint
            : transform;

        /// <summary>
        /// Точка входа в таверну (для клиентов-домов)
        /// </summary>
        public Transform TavernEntrancePoint => _tavernEntrancePoint ?? transform;

        /// <summary>
        /// Точка выхода из таверны (для клиентов-домов)
        /// </summary>
        public Transform TavernExitPoint => _tavernExitPoint ?? transform;

        /// <summary>
        /// Позиция входа в таверну (для клиентов-домов)
        /// </summary>
        public Vector3 TavernEntrancePosition => _tavernEntrancePoint != null
            ? _tavernEntrancePoint.position
            : transform.position;

        /// <summary>
        /// Позиция выхода из таверны (для клиентов-домов)
        /// </summary>
        public Vector3 TavernExitPosition => _tavernExitPoint != null
            ? _tavernExitPoint.position
            : transform.position;

        /// <summary>
        /// Устанавливает посетителя
        /// </summary>
        public void SetVisitor(Characters.Visitors.VisitorView visitor)
        {
            CurrentVisitor = visitor;
        }

        /// <summary>
        /// Убирает посетителя
        /// </summary>
        public void ClearVisitor()
        {
            CurrentVisitor = null;
        }

        /// <summary>
        /// Показать иконку заказа с нужным блюдом
        /// </summary>
        public void ShowOrderIcon(Core.Uids.Uid dishId)
        {
            // Every UI reference is null-checked, so a prefab without the order icon still runs
            // the order cycle without the icons.
            if (orderIconUI != null)
            {
                orderIconUI.SetActive(true);
            }

            // Скрываем иконку песочных часов
            if (hourglassIcon != null)
            {
                hourglassIcon.SetActive(false);
            }

            if (orderIconImage != null)
            {
                orderIconImage.gameObject.SetActive(true);
                // If the dish has no icon, the sprite from the previous order stays visible.
                var icon = dishId.GetIcon();
                if (icon != null)
                {
                    orderIconImage.sprite = icon;
                }
            }
        }

        /// <summary>
        /// Скрыть иконку заказа
        /// </summary>
        public void HideOrderIcon()
        {
            if (orderIconUI != null)
            {
                orderIconUI.SetActive(false);
            }
            
            if (hourglassIcon != null)
            {
                hourglassIcon.SetActive(false);
            }

            // HideOrderIcon also hides the timer fill, so hiding the order always leaves the timer
            // reset to 1.
            HideTimerIcon();
        }

        /// <summary>
        /// Показать иконку песочных часов (во время приготовления)
        /// </summary>
        public void ShowHourglassIcon()
        {
            // Показываем Canvas (общий контейнер для иконки заказа и часов)
            if (orderIconUI != null)
            {
                orderIconUI.SetActive(true);
            }

            // Скрываем иконку блюда
            if (orderIconImage != null)
            {
                orderIconImage.gameObject.SetActive(false);
            }

            // Показываем иконку песочных часов
            if (hourglassIcon != null)
            {
                hourglassIcon.SetActive(true);
                Debug.Log($"[OrderStationView] hourglassIcon показан на станции {name}");
            }
            else
            {
                Debug.LogWarning($"[OrderStationView] hourglassIcon не назначен на станции {name}!");
            }

            // The timer appears together with the hourglass and starts full (fill 1), so callers
            // then count it down with SetTimerFill01.
            ShowTimerIcon();
        }

        /// <summary>
        /// Скрыть иконку песочных часов
        /// </summary>
        public void HideHourglassIcon()
        {
            if (hourglassIcon != null)
            {
                hourglassIcon.SetActive(false);
            }

            HideTimerIcon();
        }

        /// <summary>
        /// Устанавливает таймер заполнения иконки (0..1).
        /// </summary>
        public void SetTimerFill01(float fill01)
        {
            if (timerIconImage == null)
            {
                return;
            }

            // Input outside 0..1 is clamped; for example 1.4 shows a full icon and -0.2 shows an
            // empty one.
            timerIconImage.fillAmount = Mathf.Clamp01(fill01);
        }

        /// <summary>
        /// Показать иконку таймера.
        /// </summary>
        public void ShowTimerIcon()
        {
            if (timerIconImage == null)
            {
                return;
            }

            timerIconImage.gameObject.SetActive(true);
            timerIconImage.fillAmount = 1f;
        }

        /// <summary>
        /// Скрыть иконку таймера.
        /// </summary>
        public void HideTimerIcon()
        {
            if (timerIconImage == null)
            {
                return;
            }

            timerIconImage.gameObject.SetActive(false);
            // The fill is reset to full while hidden, so the next show never flashes an old
            // partial value.
            timerIconImage.fillAmount = 1f;
        }

        /// <summary>
        /// Установить блюдо на стол
        /// </summary>
        public void SetDish(GameObject dishObject)
        {
            CurrentDish = dishObject;
        }

        /// <summary>
        /// Убрать блюдо со стола
        /// </summary>
        public void ClearDish()
        {
            if (CurrentDish != null)
            {
                // The dish object is destroyed here, so SetDish hands ownership of the GameObject
                // to this view.
                Object.Destroy(CurrentDish);
                CurrentDish = null;
            }
        }

        private void Awake()
        {
            // Автоматически находим таверну в сцене
            FindTavernPoints();

            // All icons start hidden, whatever state the prefab was saved in; this overlaps
            // HideOrderIcon, which already hides the hourglass and timer.
            HideOrderIcon();
            HideHourglassIcon();
            HideTimerIcon();
        }

        /// <summary>
        /// Поиск глобальных точек таверны
        /// </summary>
        private void FindTavernPoints()
        {
            // Поиск точки входа (TavernEntranceController)
            var entranceController = Object.FindAnyObjectByType<Game.Tavern.TavernEntranceController>();
            if (entranceController != null)
            {
                _tavernEntrancePoint = entranceController.transform;
                Debug.Log($"[{name}] Точка входа в таверну найдена автоматически: {_tavernEntrancePoint.name}", this);
            }
            else
            {
                Debug.LogWarning($"[{name}] TavernEntranceController или interiorTeleportPoint не найдены в сцене!", this);
            }

            // Поиск точки выхода (TavernExitTrigger)
            var exitTrigger = Object.FindAnyObjectByType<Game.Tavern.TavernExitTrigger>();
            if (exitTrigger != null)
            {
                _tavernExitPoint = exitTrigger.transform;
                Debug.Log($"[{name}] Точка выхода из таверны найдена автоматически: {_tavernExitPoint.name}", this);
            }
            else
            {
                Debug.LogWarning($"[{name}] TavernExitTrigger не найден в сцене!", this);
            }
        }

        private void OnDrawGizmosSelected()
        {
            // Точка посетителя
            if (visitorSeatPoint != null)
            {
                Gizmos.color = Color.blue;
                Gizmos.DrawWireSphere(visitorSeatPoint.position, 0.3f);
            }

            // Точка спавна блюда
            if (dishSpawnPoint != null)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawWireSphere(dishSpawnPoint.position, 0.2f);
            }

            // Дом-специфичные точки
            if (_tavernEntrancePoint != null)
            {
                Gizmos.color = Color.yellow;
                Gizmos.DrawWireSphere(_tavernEntrancePoint.position, 0.4f);
            }

            if (_tavernExitPoint != null)
            {
                Gizmos.color = Color.red;
                Gizmos.DrawWireSphere(_tavernExitPoint.position, 0.4f);
            }
        }
    }
}
