namespace Game.Tavern.Interfaces
{
    /// <summary>
    /// Типы тавернных декораций
    /// </summary>
    public enum DecorationType
    {
        /// <summary>
        /// Numbered from zero in declaration order, Painting = 0 to Pentagram = 12, so reordering
        /// shifts later values.
        /// </summary>
        Painting, // Картина
        Statue, // Статуя
        Candle, // Свеча
        Torch, // Факел
        Carpet, // Ковер
        Curtain, // Занавеска
        Plant, // Растение
        Skull, // Череп
        Crystal, // Кристалл
        Mirror, // Зеркало
        Chandelier, // Люстра
        Rune, // Руна
        Pentagram // Пентаграмма
    }
}
