/*
 * Prince body: an NpcView with nothing added, used by PrinceController.
 */
namespace Game.Characters.Resident.Views {
  public sealed class PrinceView : NpcView { }
}
