/*
 * Holds the shared runtime logic of resident NPCs: when Initialize runs it reads the tuning asset
 * from the view, registers the resident in ResidentsRegistry, configures the NavMeshAgent and
 * seeds the behavior graph blackboard. Afterwards callers drive it through threat tracking, speed
 * changes, suction progress, shelter jumps and visibility, and it forwards these to the view.
 * Derived controllers supply GetMe and may add blackboard variables through
 * InitCustomVarsToBlackboard.
 */
using System;
using System.Collections.Generic;
using Db.AI.Residents;
using Game.AI;
using Game.AI.Extensions;
using Game.Characters.Interfaces;
using Game.Core.Interfaces;
using Game.Core.Uids;
using Game.Interactables;
using Game.Weapons.Signals;
using UniRx;
using Unity.Behavior;
using UnityEngine;
using UnityEngine.AI;
using Zenject;

namespace Game.Characters.Resident {
  public abstract class AResidentController<TView, TSettings> : IResident, IInitializable, IDisposable, IGatherable, IBuffable
    where TView : IResidentView
    where TSettings : AResidentAIData {
    protected readonly TSettings Settings;
    private readonly TView _view;
    private readonly ResidentsRegistry _registry;
    private readonly Transform _viewTransform;
    private readonly PlayersManager _playersManager;
    private Uid _threatTargetId;

    private float _baseSpeed;
    private float _speedBuffMultiplier = 1f;

    private IReadOnlyDictionary<string, long> _loot;
    private readonly SignalBus _signalBus;
    public Vector3 Forward => _viewTransform.forward;

    public Uid Uid => _view.Uid;
    public Guid Guid => Guid.NewGuid();
    public GameObject Go => _view.Go;
    public EQuestEventIdType qEvtId => EQuestEventIdType.KillResident;


    public CharacterType Type { get; private set; }
    public ReactiveProperty<int> Level { get; private set; }
    public ReactiveProperty<float> Health { get; private set; }
    public ReactiveProperty<float> MaxHealth { get; private set; }
    public ReactiveProperty<float> Energy { get; private set; }
    public ReactiveProperty<float> MaxEnergy { get; private set; }
    public float MoveSpeed { get; private set; }
    public bool IsUnderAttack { get; private set; }
    public ReactiveProperty<CharacterState> CurrentState { get; private set; }
    public Vector3 Position => _viewTransform.position;
    public Vector3 LookDirection { get; private set; }
    public NavMeshAgent NavMeshAgent => _view.NavMeshAgent;
    protected BehaviorGraphAgent BehaviorAgent => _view.BehaviorAgent;
    public Animator Animator => _view.Animator;
    public bool IsDead { get; private set; }

    protected AResidentController(TView view, ResidentsRegistry registry, PlayersManager playersManager,
      SignalBus signalBus) {
      _view = view;
      _registry = registry;
      _playersManager = playersManager;
      // Settings is null when the view's data asset is not a TSettings, and Initialize then fails
      // on its first read of Settings.speed.
      Settings = _view.Data as TSettings;
      _viewTransform = _view.GetTransform();
      _signalBus = signalBus;
    }

    public void Initialize() {
      _baseSpeed = Settings.speed;
      MoveSpeed = _baseSpeed;
      // Registration goes through the abstract GetMe so each subclass registers itself; it happens
      // before the blackboard is filled, so the registry handed to the graph already contains this
      // resident.
      _registry.AddMe(GetMe());
      InitNavMeshAgent();
      InitVarsToBlackboard();
    }

    private void InitNavMeshAgent() {
      NavMeshAgent.speed = Settings.speed;
      NavMeshAgent.acceleration = Settings.acceleration;
      NavMeshAgent.angularSpeed = Settings.angularSpeed;
      NavMeshAgent.stoppingDistance = Settings.stopDistance;
    }

    private void InitVarsToBlackboard() {
      BehaviorAgent.SetVarToBoardWithCheck("Id", Uid.ToString());
      BehaviorAgent.SetVarToBoardWithCheck("ResidentsRegistry", _registry);
      InitCustomVarsToBlackboard();
    }

    public void LookAt(Vector3 direction) {
      _view.LookAt(direction);
    }

    /// <summary>
    /// Throws rather than returning null when no threat has been recorded or PlayersManager has no
    /// player with that Uid; UpdateSuctionTime calls this, so it also throws without a threat.
    /// </summary>
    public IPlayer GetThreatTargetController() {
      if (_threatTargetId == Uid.Empty) {
        throw new Exception("ThreatTargetId is empty");
      }

      var threatTargetController = _playersManager.GetPlayer(_threatTargetId);

      if (threatTargetController == null) {
        throw new Exception("ThreatTargetController is null");
      }

      return threatTargetController;
    }
    /// <summary>
    /// Records both the attack flag and the player's Uid so GetThreatTargetController can resolve
    /// the same player later.
    /// </summary>
    public void ThreatDetectedFrom(IPlayer player) {
      SetIsUnderAttack(true);
      _threatTargetId = player.Uid;
    }

    public void SetThreatTargetId(Uid threatTargetId) {
      _threatTargetId = threatTargetId;
    }

    public void SetIsUnderAttack(bool value) {
      IsUnderAttack = value;
    }

    public void SetBaseSpeed(float speed) {
      if (!IsSpeedValueAllowed(speed)) {
        return;
      }

      // Clamps to Settings.speed times speedMultiplier: with speed 3 and speedMultiplier 2 the cap
      // is 6, so SetBaseSpeed(8) stores 6, while SetBaseSpeed(4) stores 4 unchanged.
      _baseSpeed = speed > Settings.speed * Settings.speedMultiplier ? Settings.speed * Settings.speedMultiplier : speed;
      RecalculateSpeed();
    }

    public void AddSpeedModifier(float multiplier) {
      // Replaces rather than stacks the buff: calling with 1.5 and then 2 leaves a multiplier of
      // 2, and with base 4 the agent speed becomes 8.
      _speedBuffMultiplier = multiplier;
      RecalculateSpeed();
    }

    public void ResetSpeedModifier() {
      _speedBuffMultiplier = 1f;
      RecalculateSpeed();
    }

    private void RecalculateSpeed() {
      float finalMultiplier = 1f;
      finalMultiplier *= _speedBuffMultiplier;

      // MoveSpeed and the NavMeshAgent speed are set together here, so a speed change reaches the
      // agent by going through this method.
      MoveSpeed = _baseSpeed * finalMultiplier;
      UpdateNavMeshSpeed();
    }

    private bool IsSpeedValueAllowed(float speed) {
      return speed <= Settings.speed * Settings.speedMultiplier ||
             speed > 0;
    }

    private void UpdateNavMeshSpeed() {
      NavMeshAgent.speed = MoveSpeed;
    }

    protected virtual void InitCustomVarsToBlackboard() { }

    protected abstract IResident GetMe();

    public AResidentAIData GetSettings() {
      return Settings;
    }

    public void UpdateSuctionTime(float currentSuctionTime, float required) {
      _view.UpdateSuctionTime(currentSuctionTime, required, GetThreatTargetController());
    }

    public void ResetSuctionBar() {
      _view.ResetSuctionBar();
    }

    public void SetIsDead(bool value) {
      IsDead = value;
    }

    public void JumpInShelterPoint(Transform point) {
      _view.JumpInShelterPoint(point);
    }

    /// <summary>
    /// Hiding fires RemoveTargetSignal first, then disables the agent and the view's collider and
    /// renderer; showing skips the signal and re-enables all three.
    /// </summary>
    public void SetVisibilityTo(bool valueValue) {
      if (!valueValue) {
        _signalBus.Fire(new RemoveTargetSignal(Uid));
      }
      
      NavMeshAgent.enabled = valueValue;
      _view.SetVisibilityTo(valueValue);
    }

    public void MoveTo(Vector3 position) { }
    public void Interact(IInteractable interactable) { }
    public void Heal(float amount) { }

    public bool UseEnergy(float amount) {
      return true;
    }

    public void RestoreEnergy(float amount) { }
    public void ChangeState(CharacterState state) { }
    public void TakeDamage(float damage) { }
    public Vector3 GetPosition() {
      return _viewTransform.position;
    }

    public void Dispose() {
      // These properties are not assigned anywhere in this class, so the null-conditional calls
      // skip any left unset.
      Level?.Dispose();
      Health?.Dispose();
      MaxHealth?.Dispose();
      Energy?.Dispose();
      MaxEnergy?.Dispose();
      CurrentState?.Dispose();
    }

    public void Gather(Transform viewMuzzleTransform) {
      _view.OnCapture(viewMuzzleTransform);
    }
  }
}
