using Game.Core.Interfaces;

namespace Game.Buffs.Interfaces
{
    /// <summary>
    /// SlowSpeed is 0, the default for an unset value.
    /// </summary>
    public enum BuffType
    {
        SlowSpeed,
        Poison
    }

    /// <summary>
    /// The apply, update and remove methods each take the target, so one buff object is not tied to
    /// a single target.
    /// </summary>
    public interface IBuff
    {
        /// <summary>
        /// Returns the type of debuff.
        /// </summary>
        BuffType BuffType { get; }

        /// <summary>
        /// Returns the debuff activity status.
        /// </summary>
        bool IsActive { get; }

        /// <summary>
        /// Returns debuff length time.
        /// </summary>
        float Duration { get; }

        /// <summary>
        /// Applies the debuff to the target.
        /// </summary>
        void ApplyDebuff(IBuffable target);

        /// <summary>
        /// Updates the debuff status over time.
        /// </summary>
        void UpdateDebuff(IBuffable target, float deltaTime);

        /// <summary>
        /// Removes the debuff from the target.
        /// </summary>
        void RemoveDebuff(IBuffable target);
    }
}
