namespace Game.Tavern.Interfaces
{
    /// <summary>
    /// Типы тавернной мебели
    /// </summary>
    public enum FurnitureType
    {
        /// <summary>
        /// Numbered from zero in declaration order, Table = 0 to Coffin = 12.
        /// </summary>
        Table, // Стол
        Chair, // Стул
        Bed, // Кровать
        Shelf, // Полка
        Counter, // Стойка
        Cauldron, // Котел
        Oven, // Печь
        Bar, // Бар
        Throne, // Трон
        Bookshelf, // Книжный шкаф
        Altar, // Алтарь
        Cage, // Клетка
        Coffin // Гроб
    }
}
