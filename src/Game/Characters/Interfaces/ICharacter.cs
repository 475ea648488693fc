/*
 * Character contracts. ICharacter carries identity through Uid and Guid, the GameObject, a type,
 * reactive stats and state, and movement and interaction calls. ICustomer, IPlayer and IResident
 * extend it, and the last two are also IDamageable. Reactive properties let subscribers observe
 * level, health, energy, state and customer values as they change. Supporting enums classify
 * character roles, monsters, atmospheres and activity states.
 */
using System;
using System.Collections.Generic;
using Db.AI.Residents;
using Game.Cooking.Interfaces;
using Game.Core.Interfaces;
using Game.Core.Uids;
using Game.Interactables;
using UnityEngine;
using UnityEngine.AI;
using UniRx;

namespace Game.Characters.Interfaces
{
    /// <summary>
    /// Broad role returned by ICharacter.Type; separate from both ECharacterType enums.
    /// </summary>
    public enum CharacterType
    {
        Player,
        Monster,
        NPC,
        Staff
    }
    
    // Monster types
    public enum MonsterType
    {
        Vampire, 
        Werewolf, 
        Ghost, 
        Zombie, 
        Demon, 
        Ogre, 
        Goblin, 
        Skeleton, 
        Witch, 
        Dragon, 
        Elemental,
        Undead,
        Shapeshifter
    }

    // Atmosphere types
    public enum AtmosphereType
    {
        Dark,
        Gloomy,
        Mystical,
        Fiery,
        Cold,
        Ethereal,
        Bloody,
        Chaotic,
        Necrotic,
        Demonic,
        Arcane
    }
    
    /// <summary>
    /// Activity state held in ICharacter.CurrentState and changed through ChangeState.
    /// </summary>
    public enum CharacterState
    {
        Idle,
        Walking,
        Running,
        Interacting,
        Eating,
        Drinking,
        Cooking,
        Cleaning,
        Sleeping,
        Fighting,
        Dead
    }

    public interface ICharacter
    {
        Uid Uid { get; }
        Guid Guid { get; }

        GameObject Go { get; }
        CharacterType Type { get; }

        ReactiveProperty<int> Level { get; }
        ReactiveProperty<float> Health { get; }
        ReactiveProperty<float> MaxHealth { get; }
        ReactiveProperty<float> Energy { get; }
        ReactiveProperty<float> MaxEnergy { get; }
        /// <summary>
        /// MoveSpeed has no setter; speed changes go through SetBaseSpeed.
        /// </summary>
        float MoveSpeed { get; }

        void SetBaseSpeed(float speed);
        ReactiveProperty<CharacterState> CurrentState { get; }

        Vector3 Position { get; }
        Vector3 LookDirection { get; }

        void MoveTo(Vector3 position);
        void LookAt(Vector3 direction);
        void Interact(IInteractable interactable);
        void Heal(float amount);
        /// <summary>
        /// Returns a bool so the caller learns whether the energy use went through.
        /// </summary>
        bool UseEnergy(float amount);
        void RestoreEnergy(float amount);
        void ChangeState(CharacterState state);
    }
    
    public interface IAttacker
    {
        /// <summary>
        /// Accepts any IDamageable as the target.
        /// </summary>
        void Attack(IDamageable target);
    }

    // Customer/NPC interface
    public interface ICustomer : ICharacter
    {
        MonsterType MonsterType { get; }
        ReactiveProperty<float> Satisfaction { get; }
        ReactiveProperty<float> Patience { get; }
        float MaxPatience { get; }
        ReactiveProperty<int> Money { get; }
        ReactiveProperty<IOrder> CurrentOrder { get; }
        /// <summary>
        /// Float weight per food type; AtmospherePreferences does the same for each atmosphere
        /// type.
        /// </summary>
        Dictionary<FoodType, float> FoodPreferences { get; }
        Dictionary<AtmosphereType, float> AtmospherePreferences { get; }
        IOrder MakeOrder();
        void ReceiveDish(IDish dish);
        float RateDish(IDish dish);
        /// <summary>
        /// Takes a value per atmosphere type and returns a float rating.
        /// </summary>
        float RateAtmosphere(Dictionary<AtmosphereType, float> atmosphereValues);
        int Pay();
        int GiveTip();
        void Leave();
    }
    
    // Player interface
    public interface IPlayer : ICharacter, IDamageable
    {
        /// <summary>
        /// Redeclares Uid, hiding the member inherited through ICharacter for code holding an
        /// IPlayer.
        /// </summary>
        Uid Uid { get; }
        
        Camera GetCamera();
        
        void HideInteractionHint();
        void ShowInteractionHint(string text);
    }

    public interface IResident : ICharacter, IDamageable
    {
        Vector3 GetPosition();
        void SetThreatTargetId(Uid threatTargetId);
        void SetIsUnderAttack(bool value);
        /// <summary>
        /// Read-only here; SetIsUnderAttack and SetIsDead are the setters on this interface.
        /// </summary>
        bool IsUnderAttack { get; }
        bool IsDead { get; }
        NavMeshAgent NavMeshAgent { get; }
        Vector3 Forward { get; }
        Animator Animator { get; }
        IPlayer GetThreatTargetController();
        /// <summary>
        /// Takes the IPlayer itself, while SetThreatTargetId takes only a Uid.
        /// </summary>
        void ThreatDetectedFrom(IPlayer player);
        AResidentAIData GetSettings();
        void SetIsDead(bool value);
        /// <summary>
        /// Same shelter and visibility calls as IResidentView declares.
        /// </summary>
        void JumpInShelterPoint(Transform point);
        void SetVisibilityTo(bool valueValue);
    }
}
