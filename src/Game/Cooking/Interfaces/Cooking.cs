namespace Game.Cooking.Interfaces
{
    using System.Collections.Generic;
    using Core.Uids;
    using Game.Core.Interfaces;
    using Characters.Interfaces;
    using UnityEngine;
    using UniRx;

    /// <summary>
    /// Exposes collections and levels as reactive types, so UI can subscribe to changes.
    /// </summary>
    public interface ICookingManager
    {
        // Available recipes
        ReactiveCollection<IRecipe> AvailableRecipes { get; }
    
        // Available ingredients
        ReactiveCollection<IIngredient> AvailableIngredients { get; }
    
        // Prepared dishes
        ReactiveCollection<IDish> PreparedDishes { get; }
    
        // Player's cooking skill level
        ReactiveProperty<int> CookingLevel { get; }
    
        // Player's cooking skill
        ReactiveProperty<float> CookingSpeed { get; }
        /// <summary>
        /// CookingQuality sits beside CookingSpeed under the same skill comment.
        /// </summary>
        ReactiveProperty<float> CookingQuality { get; }
    
        // Adds a recipe to the available list
        void AddRecipe(IRecipe recipe);
        // Adds ingredients to inventory
        void AddIngredient(IIngredient ingredient, int amount);
        // Uses ingredients from inventory
        bool UseIngredient(IIngredient ingredient, int amount);
        // Checks if the ingredients for the recipe are available
        bool HasIngredientsForRecipe(IRecipe recipe);
        // Cooks a dish based on a recipe
        IDish CookDish(IRecipe recipe);
        // Gets a prepared dish by id
        IDish GetDish(string dishId);
        // Removes a dish from the list of ready dishes
        void RemoveDish(IDish dish);
        // Improves the player's cooking skill
        void ImproveCookingSkill(float experiencePoints);
    }


    /// <summary>
    /// Ingredient ids are strings, and the Compatibility keys are strings of the same type.
    /// </summary>
    public interface IIngredient
    {
        // Unique identifier for the ingredient
        string Id { get; }
    
        // Name of the ingredient
        string Name { get; }
    
        // Description of the ingredient
        string Description { get; }
    
        // Type of the ingredient
        IngredientType Type { get; }
    
        // Rarity of the ingredient
        IngredientRarity Rarity { get; }
    
        // Quality of the ingredient (0-1)
        float Quality { get; }
    
        // Cost of the ingredient
        int Cost { get; }
    
        // Expiration time (in seconds)
        float ExpirationTime { get; }
    
        // Ingredient effects on dish characteristics
        List<IngredientEffect> Effects { get; }
    
        // Sources of the ingredient
        List<IngredientSource> Sources { get; }
    
        // Compatibility with other ingredients
        Dictionary<string, float> Compatibility { get; }
    
        // Gets the compatibility coefficient with another ingredient
        float GetCompatibilityWith(IIngredient ingredient);
    
        // Gets the overall quality bonus that the ingredient provides
        float GetQualityBonus();
    
        // Gets the effect of the ingredient on a specific dish characteristic
        float GetEffectBonus(FoodEffect effect);
    }

    /// <summary>
    /// An order groups recipes for one customer; the dishes themselves are passed in at completion.
    /// </summary>
    public interface IOrder
    {
        // Unique identifier for the order
        string Id { get; }
    
        // Who placed the order
        ICustomer Customer { get; }
    
        // Ordered recipes
        List<IRecipe> OrderedDishes { get; }
    
        // Time when the order was created
        float CreationTime { get; }
    
        // How long the customer is willing to wait
        float MaxWaitTime { get; }
    
        // Order status
        ReactiveProperty<OrderStatus> Status { get; }
    
        // Total cost of the order
        int TotalCost { get; }

        // Adds a dish to the order
        void AddDish(IRecipe recipe);
    
        // Removes a dish from the order
        void RemoveDish(IRecipe recipe);

        // Completes the order (prepares all dishes)
        bool Complete(List<IDish> dishes);
    
        // Cancels the order
        void Cancel();
    
        // Checks if the order is outdated
        void UpdateStatus(float currentTime);
    }


    // Dishes food types
    public enum FoodType
    {
        // Основные типы блюд
        Appetizer,      // Закуска
        /// <summary>
        /// Appetizer is 0 above; values follow declaration order, so reordering shifts stored
        /// numbers.
        /// </summary>
        MainCourse,     // Основное блюдо
        Dessert,        // Десерт
        Drink,          // Напиток
        Potion,         // Зелье

        // Специальные типы
        Soup,           // Суп
        Stew,           // Рагу
        Roast,          // Жаркое
        Salad,          // Салат
        Brew,           // Варево
    }
    
    // Типы эффектов еды
    public enum FoodEffect
    {
        /// <summary>
        /// HealthRestore is 0, the default value.
        /// </summary>
        HealthRestore,     // Восстановление здоровья
        EnergyBoost,       // Восстановление энергии
        StrengthBoost,     // Увеличение силы
        SpeedBoost,        // Увеличение скорости
        ResistanceBoost,   // Увеличение сопротивления
        SatisfactionBoost, // Увеличение удовлетворенности
        PatienceBoost,     // Увеличение терпения
        LoyaltyBoost,      // Увеличение лояльности
        ReputationBoost,   // Увеличение репутации
        SpecialEffect      // Специальный эффект
    }

    /// <summary>
    /// A dish keeps a reference to its recipe and the ingredients used.
    /// </summary>
    public interface IDish
    {
        // Unique identifier for the dish
        string Id { get; }
    
        // Name of the dish
        string Name { get; }
    
        // Description of the dish
        string Description { get; }
    
        // Reference to the recipe used to create the dish
        IRecipe Recipe { get; }
    
        // Food type
        FoodType FoodType { get; }
    
        // Overall quality of the dish
        float Quality { get; }
    
        // Cost of the finished dish
        int Cost { get; }
    
        // Cooking time
        float CookingTime { get; }
    
        // Effects on restaurant characteristics
        Dictionary<FoodEffect, float> Effects { get; }
    
        // Ingredients used in preparation
        Dictionary<IIngredient, int> UsedIngredients { get; }
    
        // Dish freshness (0-1)
        ReactiveProperty<float> Freshness { get; }
    
        // Dish temperature
        ReactiveProperty<float> Temperature { get; }
    
        // Gets the value of a specific effect
        float GetEffectValue(FoodEffect effect);
    
        // Applies the dish effects to a character
        void ApplyEffectsTo(ICharacter character);
    
        // Updates the dish state over time
        void UpdateFreshness(float deltaTime);
        /// <summary>
        /// Takes the surrounding temperature as well as the elapsed time.
        /// </summary>
        void UpdateTemperature(float deltaTime, float environmentTemperature);
    
        // Gets the suitability for a specific monster type
        float GetSatisfactionForMonster(MonsterType monsterType);
    }
}
