namespace Game.Tavern.Interfaces
{
    /// <summary>
    /// The tavern that an ITavernUpgrade applies to; no members are called through it yet.
    /// </summary>
    public interface ITavernManager
    {
    }
}
