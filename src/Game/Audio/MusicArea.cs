/*
 * Music area identifiers: gray and blue.
 */
namespace Game.Audio
{
    public enum MusicArea
    {
        GRAY_AREA,
        BLUE_AREA
    }
}
