/*
 * Wraps a scene PlayerView as the player character behind IPlayer, forwarding position, camera,
 * hints, damage, teleporting and weapon switching to the view. Initialize subscribes to
 * EquipWeaponSignal on the SignalBus, so equip requests from elsewhere reach the view's active
 * weapon through ActivateWeaponByUid. Health, energy and level properties are declared but not
 * created here, and several interface members are empty.
 */
using System;
using ModestTree;
using Game.Characters.Interfaces;
using Game.Core.Interfaces;
using Game.Core.Uids;
using Game.Interactables;
using Game.Weapons.Signals;
using UniRx;
using UnityEngine;
using Zenject;

namespace Game.Characters.Player {
  public sealed class PlayerController : IPlayer, IInitializable, IDisposable {
    private readonly PlayerView _view;
    private readonly SignalBus _signalBus;
    public Uid Uid => _view.Uid;
    /// <summary>
    /// A new Guid is generated on every read, so two reads never match; Uid is the stable identity.
    /// </summary>
    public Guid Guid => Guid.NewGuid();
    public GameObject Go => _view.gameObject;
    public CharacterType Type => CharacterType.Player;
    public ReactiveProperty<int> Level { get; }
    public ReactiveProperty<float> Health { get; }
    public ReactiveProperty<float> MaxHealth { get; }
    public ReactiveProperty<float> Energy { get; }
    public ReactiveProperty<float> MaxEnergy { get; }
    public ReactiveProperty<CharacterState> CurrentState { get; } = new(CharacterState.Idle);
    public bool IsUnderAttack => false;
    public float MoveSpeed { get; private set; }
    public Vector3 Position => _view.transform.position;
    public Vector3 LookDirection => _view.transform.forward;

    private readonly CompositeDisposable _disposables = new();

    public PlayerController(PlayerView view, SignalBus signalBus) {
      _view = view;
      _signalBus = signalBus;
    }

    
    public void Initialize() {
      // Must run before any EquipWeaponSignal is fired, or that equip request never reaches the
      // view.
      _signalBus.Subscribe<EquipWeaponSignal>(OnEquipWeaponSignal);
    }
    
    public PlayerView GetView() {
      return _view;
    }

    public Camera GetCamera() {
      return _view.playerCamera;
    }

    public void HideInteractionHint() {
      _view.HideInteractionHint();
    }

    public void ShowInteractionHint(string text) {
      _view.ShowInteractionHint(text);
    }

    public void TakeDamage(float damage) {
      _view.TakeDamage(damage);
    }

    /// <summary>
    /// Only stores the value in MoveSpeed; there is no clamping and nothing is pushed to the view.
    /// </summary>
    public void SetBaseSpeed(float speed) {
      MoveSpeed = speed;
    }
    public void MoveTo(Vector3 position) {
      _view.TpTo(position);
    }

    public void LookAt(Vector3 direction) { }

    public void Interact(IInteractable interactable) { }

    public void Heal(float amount) { }

    /// <summary>
    /// Reports success for any amount without touching Energy.
    /// </summary>
    public bool UseEnergy(float amount) {
      return true;
    }

    public void RestoreEnergy(float amount) { }

    public void ChangeState(CharacterState state) {
      CurrentState.Value = state;
    }

    private void OnEquipWeaponSignal(EquipWeaponSignal signal) {
      ActivateWeaponByUid(signal.Id);
    }

    public void ActivateWeaponByUid(Uid weaponUid) {
      _view.SetActiveWeapon(weaponUid);
    }

    public void Dispose() {
      _disposables.Dispose();
    }
  }
}
