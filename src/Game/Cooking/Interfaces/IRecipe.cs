/*
 * Describes cooking: a recipe contract plus enums that classify ingredients and track order
 * status. A recipe carries its ingredient requirements, food effects and per-monster preferences.
 * It reports whether a monster type suits it, turns a cook's level and quality into a dish
 * quality, and builds an IDish from that quality.
 */
using System.Collections.Generic;
using Game.Characters.Interfaces;

namespace Game.Cooking.Interfaces
{
    public interface IRecipe
    {
        string Id { get; }
        string Name { get; }
        string Description { get; }
        FoodType FoodType { get; }
        int Difficulty { get; }
        int RequiredCookingLevel { get; }
        float CookingTime { get; }
        /// <summary>
        /// Each required ingredient is a dictionary key paired with an int, so one ingredient
        /// appears at most once per recipe.
        /// </summary>
        Dictionary<IIngredient, int> RequiredIngredients { get; }
        List<FoodEffect> FoodEffects { get; }
        int BaseCost { get; }
        Dictionary<MonsterType, float> MonsterPreferences { get; }

        bool IsSuitableForMonster(MonsterType monsterType);
        /// <summary>
        /// The float this returns matches the parameter CreateDish takes, which lets the two calls
        /// chain.
        /// </summary>
        float GetDishQuality(int cookingLevel, float cookingQuality);
        IDish CreateDish(float quality);
    }
    
    public enum IngredientEffect
    {
        Healing, // Лечение
        Energizing, // Энергия
        Strengthening, // Сила
        Speeding, // Скорость
        Protective, // Защита
        Satisfying, // Сытость
        Calming, // Успокоение
        Binding, // Связывание
        Enhancing, // Усиление
        Transforming, // Трансформация
        Corrupting // Порча
    }

    /// <summary>
    /// Members take values 0 to 5 in declaration order, from Common to Mythical.
    /// </summary>
    public enum IngredientRarity
    {
        Common, // Обычный
        Uncommon, // Необычный
        Rare, // Редкий
        VeryRare, // Очень редкий
        Legendary, // Легендарный
        Mythical // Мифический
    }

    public enum IngredientSource
    {
        Market, // Рынок
        Forest, // Лес
        Mountain, // Гора
        Swamp, // Болото
        Cave, // Пещера
        Dungeon, // Подземелье
        Graveyard, // Кладбище
        Battlefield, // Поле боя
        Ruins, // Руины
        DemonRealm, // Демоническое царство
        SpiritWorld, // Мир духов
        Void // Бездна
    }

    public enum IngredientType
    {
        Meat,
        Vegetable,
        Fruit,
        Herb,
        Spice,
        Liquid,
        Powder,
        Crystal,
        Bone,
        Organ,
        Essence,
        Blood,
        Fungus,
        Poison
    }

    /// <summary>
    /// Created is 0, so a default OrderStatus reads as Created.
    /// </summary>
    public enum OrderStatus
    {
        Created, // Создан
        InProgress, // В процессе
        Ready, // Готов
        Delivered, // Доставлен
        Completed, // Завершен
        Cancelled, // Отменен
        Failed // Провален
    }
}
