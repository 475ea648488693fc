/*
 * Inspector-editable currency definitions that implement ICurrency, plus a list asset that finds
 * one by string id. Each property is backed by a serialized field with a private setter, so values
 * come from the asset rather than from code.
 */
namespace Db.Currencies.Impls;

using Game.Currency;
using System.Linq;
using UnityEngine;

[CreateAssetMenu(fileName = "newcurrency", menuName = "Currencies/TestCurrencyData")]
public sealed class TestCurrenciesData : ScriptableObject, ICurrency
{
    [field: SerializeField] public string Id { get; private set; }
    [field: SerializeField] public string Name { get; private set; }
    [field: SerializeField] public string Description { get; private set; }
    [field: SerializeField] public Sprite Icon { get; private set; }
    [field: SerializeField] public ECurrencyRarity Rarity { get; private set; }
    [field: SerializeField] public ECurrencyType Type { get; private set; }

    [field: SerializeField] public int MaxStackSize { get; private set; }
}

[CreateAssetMenu(fileName = "TestCurrenciesListData", menuName = "Currencies/TestCurrenciesListData")]
public sealed class TestCurrenciesListData : ScriptableObject
{
    /// <summary>
    /// Serialized array edited in the inspector; the public property returns this same array.
    /// </summary>
    [SerializeField] private TestCurrenciesData[] currencies;
    public TestCurrenciesData[] Currencies => currencies;

    /// <summary>
    /// Scans in order and returns the first definition whose Id matches, so a duplicate id resolves
    /// to the earlier entry; returns null when none matches.
    /// </summary>
    public ICurrency GetCurrencyInfo(string currencyId) => currencies.FirstOrDefault(c => c.Id == currencyId);
}
