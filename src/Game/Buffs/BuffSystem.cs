using System.Collections.Generic;
using Game.Buffs.Interfaces;
using Game.Core.Interfaces;
using UnityEngine;
using Zenject;

namespace Game.Buffs
{
  /// <summary>
  /// Keeps at most one buff per BuffType for each target and drops a target once it has none left.
  /// </summary>
  public sealed class BuffSystem : IFixedTickable
  {
    private readonly Dictionary<IBuffable, Dictionary<BuffType, IBuff>> _activeBuffs = new();

    /// <summary>
    /// A buff of the same type replaces the old one, and the old one is removed first so its effect
    /// on the target is undone before the new one applies.
    /// </summary>
    public void ApplyBuff(IBuffable target, IBuff buff)
    {
      if (!_activeBuffs.ContainsKey(target))
      {
        _activeBuffs[target] = new Dictionary<BuffType, IBuff>();
      }

      var debuffs = _activeBuffs[target];
      var buffType = buff.BuffType;

      // Если дебафф такого типа уже есть, удаляем его
      if (debuffs.ContainsKey(buffType))
      {
        debuffs[buffType].RemoveDebuff(target);
        debuffs.Remove(buffType);
      }

      // Применяем новый дебафф
      buff.ApplyDebuff(target);
      debuffs[buffType] = buff;
    }

    public void RemoveDebuff(IBuffable target, BuffType buffType)
    {
      if (!_activeBuffs.TryGetValue(target, out var debuffs))
      {
        return;
      }

      // Если дебаффа такого типа нет у цели, ничего не делаем
      if (!debuffs.ContainsKey(buffType))
        return;

      debuffs[buffType].RemoveDebuff(target);
      debuffs.Remove(buffType);

      if (debuffs.Count == 0)
      {
        _activeBuffs.Remove(target);
      }
    }

    public void FixedTick()
    {
      // Обновляем снимок ключей, потому что там где-то может удаляться IBuffable
      // из коллекции, и возникнет ошибка
      var keys = new List<IBuffable>(_activeBuffs.Keys);

      foreach (var target in keys)
      {
        var debuffs = _activeBuffs[target];
        // Expired types are collected first because removing from debuffs while enumerating its
        // Values would throw.
        var buffToRemove = new List<BuffType>();

        foreach (var debuff in debuffs.Values)
        {
          // Uses Time.deltaTime from inside FixedTick, which Unity reports as the fixed step
          // during the fixed update.
          debuff.UpdateDebuff(target, Time.deltaTime);

          if (!debuff.IsActive)
          {
            buffToRemove.Add(debuff.BuffType);
          }
        }

        // Удаляем неактивные дебаффы
        foreach (var debuffType in buffToRemove)
        {
          debuffs[debuffType].RemoveDebuff(target);
          debuffs.Remove(debuffType);
        }

        // Удаляем цель, если у неё нет дебаффов
        if (debuffs.Count == 0)
        {
          _activeBuffs.Remove(target);
        }
      }
    }
  }
}
