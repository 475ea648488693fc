/*
 * Contract for anything a character can interact with, carrying identity, a position and a radius
 * for range checks. Interact returns a Task<bool> success flag. BuildInteractionData packages the
 * data that interaction handlers receive.
 */
using Cysharp.Threading.Tasks;
using UnityEngine;
using System.Threading.Tasks;
using Game.Characters.Interfaces;
using Game.Interactables.Data;

namespace Game.Interactables
{
    public interface IInteractable
    {
        string Uid { get; }
        string Name { get; }
        string Description { get; }
        EInteractableType EInteractableType { get; }
        Vector3 Position { get; }
        float InteractionRadius { get; }
        bool IsInteractable { get; set; }
        Task<bool> Interact(ICharacter character);
        bool IsInInteractionRange(ICharacter character);
        string GetInteractionHint();
        InteractionData BuildInteractionData();
        UniTask StartDelayAsync(int i);
    }

    /// <summary>
    /// None is 0, so an unset type defaults to None.
    /// </summary>
    public enum EInteractableType
    {
        None,    
        Station,
        Character,
        Item,
        Weapon,
        Use,
        Talk,
        Take
    }
    

}
