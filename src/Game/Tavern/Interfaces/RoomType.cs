namespace Game.Tavern.Interfaces
{
    /// <summary>
    /// Типы тавернных помещений
    /// </summary>
    public enum RoomType
    {
        /// <summary>
        /// Numbered from zero in declaration order, MainHall = 0 to ThroneRoom = 9.
        /// </summary>
        MainHall, // Главный зал
        Kitchen, // Кухня
        Bedroom, // Спальня
        Cellar, // Подвал
        Laboratory, // Лаборатория
        DemonicHall, // Демонический зал
        CryptHall, // Зал склепа
        AlchemyLab, // Алхимическая лаборатория
        Storage, // Кладовая
        ThroneRoom // Тронный зал
    }
}
