using Cysharp.Threading.Tasks;
using Game.Characters.Interfaces;
using Game.Interactables.Data;
using Game.Interactables.Signals;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.Serialization;
using Zenject;

namespace Game.Interactables.Impls
{
    /// <summary>
    /// Класс представляет Абстрактный базовый класс для всех интерактивных объектов.
    /// </summary>
    public abstract class ABaseInteractable : MonoBehaviour, IInteractable
    {
        /// <summary>
        /// Left at its default until a subclass sets it in Awake; a subclass that does not set it
        /// is dispatched under that default value.
        /// </summary>
        protected EInteractableType InteractableType;

        [Header("Основные настройки")]
        [SerializeField] protected string uid;
        /// <summary>
        /// Keeps values saved under the old field name when loading existing scenes and prefabs.
        /// </summary>
        [FormerlySerializedAs("stationName")]
        [SerializeField] protected string objectName;
        [SerializeField] protected string description;
        [SerializeField] protected float interactionRadius = 2f;

        /// <summary>
        /// Возвращает уникальный идентификатор интерактивного объекта.
        /// </summary>
        public string Uid => uid;

        /// <summary>
        /// Возвращает имя интерактивного объекта.
        /// </summary>
        public string Name => objectName;

        /// <summary>
        /// Возвращает описание интерактивного объекта.
        /// </summary>
        public string Description => string.IsNullOrEmpty(description) ? $"Press E to open {Name}" : description;

        /// <summary>
        /// Возвращает тип интерактивного объекта.
        /// </summary>
        public EInteractableType EInteractableType => InteractableType;

        /// <summary>
        /// Возвращает позицию интерактивного объекта.
        /// </summary>
        public Vector3 Position => transform.position;

        /// <summary>
        /// Возвращает радиус взаимодействия с интерактивным объектом.
        /// </summary>
        public float InteractionRadius => interactionRadius;

        bool _isInteractable = true;

        /// <summary>
        /// Возвращает или устанавливает, можно ли взаимодействовать с интерактивным объектом.
        /// </summary>
        public bool IsInteractable 
        {
            get => _isInteractable;
            set => _isInteractable = value;
        }

        /// <summary>
        /// Инициализация при создании объекта.
        /// </summary>
        protected virtual void Awake()
        {
            // Falls back to the GameObject name, so objects with the same name share an id.
            if (string.IsNullOrEmpty(uid))
                uid = gameObject.name;

            if (string.IsNullOrEmpty(objectName))
                objectName = gameObject.name;
        }

        /// <summary>
        /// Создается InteractionData на основе данных интерактивного объекта.
        /// </summary>
        /// <returns>InteractionData на основе данных интерактивного объекта.</returns>
        public InteractionData BuildInteractionData()
        {
            // Built anew on each call, so it reflects the current position and field values.
            return new InteractionData(
                id: uid,
                name: objectName,
                description: description,
                type: InteractableType,
                position: Position,
                interactionRadius: interactionRadius
            );
        }

        
        /// <summary>
        /// Обработчик взаимодействия интерактивного объекта.
        /// </summary>
        public virtual async Task<bool> Interact(ICharacter character)
        {
            Debug.Log($"[{GetType().Name}] Взаимодействие с {Name}");
            
            var interactionData = BuildInteractionData();
            var result = await OnInteract(interactionData, character);
            return result;
        }

        /// <summary>
        /// Переопределяемый метод для специфичной логики взаимодействия.
        /// </summary>
        protected virtual async Task<bool> OnInteract(InteractionData interactionData, ICharacter character)
        {
            // The yield keeps the method truly asynchronous even though it does nothing else.
            await UniTask.Yield();
            return true;
        }

        /// <summary>
        /// Обработчик проверки возможности взаимодействия с интерактивным объектом.
        /// </summary>
        public virtual bool IsInInteractionRange(ICharacter character)
        {
            if (character == null) return false;
            
            // Compares straight-line 3D distance, height included; the boundary counts as in
            // range.
            var distance = Vector3.Distance(Position, character.Position);
            return distance <= interactionRadius;
        }

        /// <summary>
        /// Обработчик подсказки взаимодействия интерактивного объекта.
        /// </summary>
        public virtual string GetInteractionHint()
        {
            return $"{Description}";
        }

        /// <summary>
        /// Устанавливает задержку между выбором объекта взаимодействия и его активацией.
        /// </summary>
        public virtual async UniTask StartDelayAsync(int delayMs)
        {
            // Only sets IsInteractable back to true after the delay; clearing it beforehand is up
            // to the caller.
            await UniTask.Delay(delayMs);
            IsInteractable = true;
        }

        protected virtual void OnDrawGizmosSelected()
        {
            // Зона взаимодействия
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(Position, interactionRadius);
        }
    }
}
