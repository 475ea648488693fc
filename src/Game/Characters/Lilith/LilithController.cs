/*
 * Lets character and quest code drive a LilithView through ICharacter and IQuestGiver. Moves set
 * the view transform directly, quest states are forwarded to the view's icons, and the state is
 * kept only in memory.
 */
using System;
using Core.IdMapping;
using Game.Core.Uids;
using Game.Interactables;
using Game.Characters.Interfaces;
using UniRx;
using UnityEngine;

namespace Game.Characters.Lilith
{
  /// <summary>
  /// Adapter that exposes a LilithView as a character and quest giver; only Uid, Guid, Go, MoveTo
  /// and SetQuestState use the view, and the reactive stats other than CurrentState stay null.
  /// </summary>
  public sealed class LilithController : ICharacter, IQuestGiver
  {
    private readonly LilithView _view;

    public LilithController(LilithView view)
    {
      _view = view;
    }


    /// <summary>
    /// The mapping service is asked for the view's uid string on every read.
    /// </summary>
    public Uid Uid => UidMappingService.GetOrCreateUid(_view.uid);
    /// <summary>
    /// A new Guid is generated on every read, so two reads give different values.
    /// </summary>
    public Guid Guid => Guid.NewGuid();
    public GameObject Go => _view.gameObject;
    public CharacterType Type { get; }
    public ReactiveProperty<int> Level { get; }
    public ReactiveProperty<float> Health { get; }
    public ReactiveProperty<float> MaxHealth { get; }
    public ReactiveProperty<float> Energy { get; }
    public ReactiveProperty<float> MaxEnergy { get; }
    public float MoveSpeed { get; private set; }
    /// <summary>
    /// Starts at Idle; ChangeState writes Value, and UniRx subscribers are notified when it
    /// changes.
    /// </summary>
    public ReactiveProperty<CharacterState> CurrentState { get; } = new(CharacterState.Idle);
    public Vector3 Position { get; }
    public Vector3 LookDirection { get; }

    public void SetBaseSpeed(float speed) => MoveSpeed = speed;
    /// <summary>
    /// Teleports the view instantly, with no pathing or interpolation.
    /// </summary>
    public void MoveTo(Vector3 position) => _view.transform.position = position;
    public void LookAt(Vector3 direction) { }
    public void Interact(IInteractable interactable) { }
    public void Heal(float amount) { }
    /// <summary>
    /// Reports success for any amount and changes nothing.
    /// </summary>
    public bool UseEnergy(float amount) => true;
    public void RestoreEnergy(float amount) { }
    public void ChangeState(CharacterState state) => CurrentState.Value = state;


    public void SetQuestState(QuestGiverQuestsState state)
    {
      _view.SetQuestState(state);
    }
  }
}
