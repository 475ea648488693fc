/*
 * Placeable tavern furniture shaped like IDecoration but without the atmosphere and monster
 * fields. It has a reactive Level and Condition, a settable Position, a fixed Size, a cost, a
 * tavern-level gate and per-BonusType bonuses.
 */
using System.Collections.Generic;
using Game.Characters.Interfaces;
using UnityEngine;
using UniRx;

namespace Game.Tavern.Interfaces
{
    /// <summary>
    /// Интерфейс для тавернной мебели
    /// </summary>
    public interface IFurniture
    {
        string Id { get; }
        string Name { get; }
        string Description { get; }
        FurnitureType Type { get; }
        ReactiveProperty<int> Level { get; }
        ReactiveProperty<float> Condition { get; }
        Vector3 Position { get; set; }
        Vector3 Size { get; }
        int Cost { get; }
        int RequiredTavernLevel { get; }

        void Repair(float value);
        void Upgrade();
        Dictionary<BonusType, float> GetBonuses();
        void Interact(ICharacter character);
    }
}
