/*
 * Poison buff that only tracks IsActive: applying sets it and removing clears it. UpdateDebuff
 * does nothing, so Duration and DamagePerSec are stored but not acted on here, and the buff does
 * not deactivate by itself.
 */
using Game.Buffs.Interfaces;
using Game.Core.Interfaces;

namespace Game.Buffs.Impls
{
  public sealed class PoisonBuff : IBuff
  {
    public BuffType BuffType => BuffType.Poison;
    public bool IsActive { get; private set; }
    public float Duration { get; }
    public float DamagePerSec { get; }

    public PoisonBuff(float dmgPerSec = 0, float duration = 0f)
    {
      DamagePerSec = dmgPerSec;
      Duration = duration;
    }

    public void ApplyDebuff(IBuffable target)
    {
      IsActive = true;
    }

    public void UpdateDebuff(IBuffable target, float deltaTime)
    {
      
    }

    public void RemoveDebuff(IBuffable target)
    {
      IsActive = false;
    }
  }
}
