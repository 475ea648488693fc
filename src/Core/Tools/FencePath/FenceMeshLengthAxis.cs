/*
 * Names which local axis and direction a fence mesh's length runs along: X or Z, positive or
 * negative.
 */
namespace Core.Tools.FencePath
{
    public enum FenceMeshLengthAxis
    {
        PositiveZ,
        NegativeZ,
        PositiveX,
        NegativeX,
    }
}
