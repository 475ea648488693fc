/*
 * Specializes the resident controller for the prince view and prince data, adding nothing beyond
 * returning itself from GetMe so the registry receives this instance.
 */
using Db.AI.Residents.Impls;
using Game.AI;
using Game.Characters.Interfaces;
using Game.Characters.Resident.Views;
using UnityEngine;
using UnityEngine.AI;
using Zenject;

namespace Game.Characters.Resident.Controllers {
  public sealed class PrinceController : AResidentController<PrinceView, PrinceData> {
    public PrinceController(PrinceView view, ResidentsRegistry registry,
      PlayersManager playersManager, SignalBus signalBus) : base(view, registry, playersManager, signalBus) { }

    protected override IResident GetMe() {
      return this;
    }
  }
}
