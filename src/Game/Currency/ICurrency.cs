/*
 * Defines metadata shared by money, ingredients, weapons and other goods, with each stack capped
 * at MaxStackSize.
 */
using UnityEngine;

namespace Game.Currency
{
    public interface ICurrency
    {
        string Id { get; }
        string Name { get; }
        string Description { get; }
        Sprite Icon { get; }
        ECurrencyRarity Rarity { get; }
        ECurrencyType Type { get; }
        int MaxStackSize { get; }
    }

    public enum ECurrencyRarity : byte
    {
        Common,
        Uncommon,
        Rare,
        Epic,
        Legendary
    }

    /// <summary>
    /// None is declared last, so a default ECurrencyType is Money, not None.
    /// </summary>
    public enum ECurrencyType : byte
    {
        Money,
        Ingredient,
        Resource,
        Special,
        Weapon,
        Placeable,
        None
    }
}
