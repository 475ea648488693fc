namespace Core.FPC
{
    /// <summary>
    /// Marks the first-person controller; no members are called through it.
    /// </summary>
    public interface IFpc
    {
    }
}
