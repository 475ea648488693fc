namespace Game.Spawn
{
    /// <summary>
    /// Типы точек спавна.
    /// </summary>
    public enum ESpawnPointType : byte
    {
        /// <summary>
        /// Byte-backed and numbered from zero: Villager = 0, Visitor = 1, Cockroach = 2.
        /// </summary>
        Villager,
        Visitor,
        Cockroach
    }
}
