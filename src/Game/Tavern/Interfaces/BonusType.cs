namespace Game.Tavern.Interfaces
{
    /// <summary>
    /// Типы тавернных бонусов
    /// </summary>
    public enum BonusType
    {
        /// <summary>
        /// Used as dictionary keys by GetBonuses and numbered from zero in declaration order.
        /// </summary>
        ReputationGain, // Прирост репутации
        MoneyGain, // Прирост денег
        CookingSpeed, // Скорость приготовления
        IngredientQuality, // Качество ингредиентов
        CustomerSatisfaction, // Довольство клиентов
        CleaningEfficiency, // Эффективность уборки
        AtmosphereBoost // Усиление атмосферы
    }
}
