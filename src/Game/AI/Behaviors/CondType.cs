/*
 * Comparison kinds: at most, equal, at least, and strictly greater.
 */
namespace Game.AI.Behaviors
{
    public enum CondType
    {
        LowerOrEqual,
        Equal,
        GreaterOrEqual,
        Greater
    }
}
