/*
 * Marks its object as a weapon interactable on Awake and, when interacted with, can hide the
 * object after a short delay.
 */
using System.Threading.Tasks;
using UnityEngine;
using Game.Interactables.Data;
using Game.Characters.Interfaces;
using Cysharp.Threading.Tasks;

namespace Game.Interactables.Impls
{
    /// <summary>
    /// Предметы для получения оружия (в т.ч. пойманную рыбу)
    /// </summary>
    public class WeaponInteractable : ABaseInteractable
    {
        [Header("Настройки оружия")]
        [SerializeField] private bool destroyOnPickup = true;
        [SerializeField] private float pickupDelay = 0.25f;
        
        protected override void Awake()
        {
            base.Awake();
            InteractableType = EInteractableType.Weapon;
            Debug.Log($"[WeaponInteractable] Оружие {Name} инициализировано");
        }
        
        protected override async Task<bool> OnInteract(InteractionData interactionData, ICharacter character)
        {
            Debug.Log($"[{nameof(WeaponInteractable)}] Взаимодействие с оружием {Name} для {character.Type}");
            
            if (destroyOnPickup)
            {
                // pickupDelay is in seconds and is converted to whole milliseconds by truncation,
                // so the default 0.25 gives 250 ms. The object is then deactivated, not destroyed,
                // and true is returned in both cases.
                await UniTask.Delay((int)(pickupDelay * 1000));
                gameObject.SetActive(false);
            }
            
            return true;
        }
    }
}
