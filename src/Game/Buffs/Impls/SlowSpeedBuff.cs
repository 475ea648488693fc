/*
 * Slow debuff that gives the target a speed modifier when applied and resets the target's speed
 * modifier when removed. UpdateDebuff does nothing, so the buff stays active until something
 * removes it.
 */
using Game.Buffs.Interfaces;
using Game.Core.Interfaces;
using UnityEngine;

namespace Game.Buffs.Impls
{
  public sealed class SlowSpeedBuff : IBuff
  {
    private readonly float _slowFactor; // Множитель замедления (0-1)

    public BuffType BuffType => BuffType.SlowSpeed;
    public bool IsActive { get; private set; }
    public float Duration { get; private set; }

    public SlowSpeedBuff(float slowFactor = 0.5f, float duration = 0)
    {
      // Clamp01 keeps the factor within 0..1, so 1.5 becomes 1 and -0.2 becomes 0.
      _slowFactor = Mathf.Clamp01(slowFactor);
      Duration = duration;
    }

    public void ApplyDebuff(IBuffable target)
    {
      IsActive = true;
      target.AddSpeedModifier(_slowFactor); // Добавляем модификатор скорости
    }

    public void UpdateDebuff(IBuffable target, float deltaTime)
    {
      // Постоянный эффект
    }

    public void RemoveDebuff(IBuffable target)
    {
      IsActive = false;
      target.ResetSpeedModifier(); // Убираем модификатор скорости
    }
  }
}
