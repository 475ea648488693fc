using Cysharp.Threading.Tasks;
using Game.Characters.Interfaces;
using Game.Interactables.Data;
using System.Threading.Tasks;
using UnityEngine;

namespace Game.Interactables.Impls
{
    /// <summary>
    /// Класс представляет интерактивный объект, представляющий персонажей.
    /// </summary>
    public class CharacterInteractable : ABaseInteractable
    {
        /// <summary>
        /// Serialized but not read by the code here.
        /// </summary>
        [SerializeField] private string[] dialogueOptions;

        /// <summary>
        /// Обработчик Awake для инициализации персонажа.
        /// </summary>
        protected override void Awake()
        {
            // base.Awake runs first so Name is already filled in for the log below.
            base.Awake();
            InteractableType = EInteractableType.Character;
            Debug.Log($"[CharacterInteractable] Персонаж {Name} инициализирован");
        }
        
        /// <summary>
        /// Метод для обработки взаимодействия персонажа.
        /// </summary>
        protected override async Task<bool> OnInteract(InteractionData interactionData, ICharacter character)
        {
            // character is dereferenced without a null check, so a null character throws here.
            Debug.Log($"[{nameof(CharacterInteractable)}] Специфичная логика персонажа {Name} для {character.Type}");
            
            await UniTask.Yield();
            
            return true;
        }
    }
}
