namespace Game.Tavern.Interfaces
{
    /// <summary>
    /// Типы тавернных улучшений
    /// </summary>
    public enum UpgradeType
    {
        /// <summary>
        /// Numbered from zero, RoomExpansion = 0 to SpecialAbility = 7, so reordering changes later
        /// values.
        /// </summary>
        RoomExpansion, // Расширение помещения
        KitchenUpgrade, // Улучшение кухни
        AtmosphereUpgrade, // Улучшение атмосферы
        SecurityUpgrade, // Улучшение безопасности
        StorageUpgrade, // Улучшение хранения
        StaffUpgrade, // Улучшение персонала
        ReputationBoost, // Повышение репутации
        SpecialAbility // Особая способность
    }
}
