/*
 * Byte-sized ids for teleport destinations; None is 0 and every other member has a fixed explicit
 * value.
 */
namespace Db.Teleport
{
    public enum ETeleportLocationId : byte
    {
        None = 0,
        TavernaHall = 1,
        TavernaBar = 2,
        TavernaEntrance = 3,
        TavernaExit = 4,
        TavernaKitchen = 5,
        PitVillage = 6,
        PitTavern = 7,
    }
}
