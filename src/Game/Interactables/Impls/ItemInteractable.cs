using Cysharp.Threading.Tasks;
using Game.Characters.Interfaces;
using System;
using System.Threading.Tasks;
using UnityEngine;
using Zenject;

namespace Game.Interactables.Impls
{
    /// <summary>
    /// Класс, представляющий интерактивный предмет, который можно взять или использовать.
    /// </summary>
    public class ItemInteractable : ABaseInteractable
    {
        [Header("Настройки предмета")]
        [SerializeField] private bool destroyOnPickup = true;
        /// <summary>
        /// Seconds; converted to milliseconds below, e.g. 0.5 becomes 500.
        /// </summary>
        [SerializeField] private float pickupDelay = 0.5f;
        
        public event Action OnPickup;

        /// <summary>
        /// Метод, вызываемый при инициализации предмета.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            InteractableType = EInteractableType.Item;
            Debug.Log($"[ItemInteractable] Предмет {Name} инициализирован");
        }
        
        /// <summary>
        /// Метод, вызываемый при взаимодействии с предметом.
        /// </summary>
        protected override async Task<bool> OnInteract(Data.InteractionData interactionData, ICharacter character)
        {
            Debug.Log($"[{nameof(ItemInteractable)}] Специфичная логика предмета {Name} для {character.Type}");

            // Subscribers run before the object is destroyed, while it is still valid.
            OnPickup?.Invoke();

            if (destroyOnPickup)
            {
                // Задержка перед уничтожением для возможности анимаций
                await UniTask.Delay((int)(pickupDelay * 1000));
                // The caller gets true only after the delay and destruction, so awaiting it takes
                // pickupDelay.
                Destroy(gameObject);
            }

            return true;
        }
        
        protected override void OnDrawGizmosSelected()
        {
            base.OnDrawGizmosSelected();
            
            // Иконка предмета
            Gizmos.color = Color.green;
            Gizmos.DrawWireCube(Position, Vector3.one * 0.5f);
        }
    }
}
