using Game.Characters.Interfaces;

namespace Game.Core.Interfaces
{
    /// <summary>
    /// Интерфейс для дебафф (отрицательных эффектов)
    /// </summary>
    public interface IDebuffable : ICharacter
    {
        /// <summary>
        /// Extends ICharacter, so only characters can take this speed modifier.
        /// </summary>
        void ModifyMoveSpeed(float slowFactor);
    }
}
