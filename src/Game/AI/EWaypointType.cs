/*
 * Byte-backed waypoint kind with a single member, Default, whose value is 0.
 */
namespace Game.AI
{
    public enum EWaypointType : byte
    {
        Default = 0,
    }
}
