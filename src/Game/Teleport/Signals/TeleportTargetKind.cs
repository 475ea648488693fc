/*
 * Explicit values pin each kind's byte number; Player, at 0, is the default.
 */
namespace Game.Teleport.Signals
{
    public enum TeleportTargetKind : byte
    {
        Player = 0,
        Uid = 1,
        PersistentSceneId = 2,
    }
}
