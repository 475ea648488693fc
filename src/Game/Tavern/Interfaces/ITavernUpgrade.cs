/*
 * A tavern upgrade gated by cost, tavern level, reputation and other upgrades, which it lists by
 * their string Id. Apply receives the ITavernManager to change, and GetBonuses reports what the
 * upgrade grants.
 */
using System.Collections.Generic;
using Game.Characters.Interfaces;
using UnityEngine;

namespace Game.Tavern.Interfaces
{
    /// <summary>
    /// Интерфейс для тавернных улучшений
    /// </summary>
    public interface ITavernUpgrade
    {
        string Id { get; }
        string Name { get; }
        string Description { get; }
        UpgradeType Type { get; }
        int Cost { get; }
        int RequiredTavernLevel { get; }
        float RequiredReputation { get; }
        List<string> RequiredUpgrades { get; }

        Dictionary<BonusType, float> GetBonuses();
        void Apply(ITavernManager tavernManager);
    }
}
