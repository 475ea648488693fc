/*
 * Villager body: an NpcView with nothing added, used by VillagerController.
 */
namespace Game.Characters.Resident.Views {
  public sealed class VillagerView : NpcView { }
}
