/*
 * Warrior body: an NpcView with nothing added, used by WarriorController.
 */
namespace Game.Characters.Resident.Views {
  public sealed class WarriorView : NpcView { }
}
