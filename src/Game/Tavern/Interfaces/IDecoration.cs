/*
 * A placeable tavern decoration whose Level and Condition are reactive, so observers see upgrades
 * and repairs. Position is settable while Size is fixed. GetBonuses returns values per BonusType,
 * and AtmosphereBonus with AffectedMonsterTypes ties the decoration to specific monsters.
 */
using System.Collections.Generic;
using Game.Characters.Interfaces;
using UnityEngine;
using UniRx;

namespace Game.Tavern.Interfaces
{
    /// <summary>
    /// Интерфейс для тавернной декорации
    /// </summary>
    public interface IDecoration
    {
        string Id { get; }
        string Name { get; }
        string Description { get; }
        DecorationType Type { get; }
        ReactiveProperty<int> Level { get; }
        ReactiveProperty<float> Condition { get; }
        Vector3 Position { get; set; }
        Vector3 Size { get; }
        int Cost { get; }
        int RequiredTavernLevel { get; }
        float AtmosphereBonus { get; }
        List<MonsterType> AffectedMonsterTypes { get; }

        void Repair(float value);
        void Upgrade();
        Dictionary<BonusType, float> GetBonuses();
        void Interact(ICharacter character);
    }
}
