/*
 * Specializes the resident controller for warriors, adding combat tuning from WarriorData to the
 * behavior graph blackboard and the ability to attack.
 */
using Db.AI.Residents.Impls;
using Game.AI;
using Game.AI.Extensions;
using Game.Characters.Interfaces;
using Game.Characters.Resident.Views;
using Game.Core.Interfaces;
using UnityEngine;
using UnityEngine.AI;
using Zenject;

namespace Game.Characters.Resident.Controllers {
  public sealed class WarriorController : AResidentController<WarriorView, WarriorData>, IAttacker {
    public WarriorController(WarriorView view, ResidentsRegistry registry,
      PlayersManager playersManager, SignalBus signalBus) : base(view, registry, playersManager, signalBus) { }

    protected override IResident GetMe() {
      return this;
    }

    /// <summary>
    /// Runs from the base InitVarsToBlackboard after Id and ResidentsRegistry are set; the string
    /// keys must match the variable names in the warrior's behavior graph.
    /// </summary>
    protected override void InitCustomVarsToBlackboard() {
      BehaviorAgent.SetVarToBoardWithCheck("IsEscort", Settings.isEscort);
      BehaviorAgent.SetVarToBoardWithCheck("MeleeAttackDistance", Settings.meleeAttackDistance);
      BehaviorAgent.SetVarToBoardWithCheck("RangeAttackDistance", Settings.rangeAttackDistance);
      BehaviorAgent.SetVarToBoardWithCheck("MeleeAttackDelay", Settings.meleeAttackDelaySeconds);
      BehaviorAgent.SetVarToBoardWithCheck("BreakawayDistance", Settings.breakawayDistance);
      BehaviorAgent.SetVarToBoardWithCheck("PointInspectionSec", Settings.pointInspectionSeconds);
    }
    public void Attack(IDamageable target) {
      // Deals a fixed 4 damage regardless of WarriorData.
      target.TakeDamage(4);
    }
  }
}
