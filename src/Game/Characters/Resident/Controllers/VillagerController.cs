/*
 * Specializes the resident controller for the villager view and villager data; GetMe returns this
 * instance so the base registers it in the registry.
 */
using Db.AI.Residents.Impls;
using Game.AI;
using Game.Characters.Interfaces;
using Game.Characters.Resident.Views;
using Zenject;

namespace Game.Characters.Resident.Controllers {
  public sealed class VillagerController : AResidentController<VillagerView, VillagerData> {
    public VillagerController(VillagerView view, ResidentsRegistry registry,
      PlayersManager playersManager, SignalBus signalBus) : base(view, registry, playersManager, signalBus) { }

    protected override IResident GetMe() {
      return this;
    }
  }
}
