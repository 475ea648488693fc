using Game.Characters.Interfaces;

namespace Game.Core.Interfaces
{
    /// <summary>
    /// Интерфейс для бафф (положительных эффектов)
    /// </summary>
    public interface IBuffable : ICharacter
    {
        /// <summary>
        /// Implementers are always characters, because IBuffable extends ICharacter.
        /// </summary>
        void AddSpeedModifier(float multiplier);
        void ResetSpeedModifier();
    }
}
