using UnityEngine;

namespace Game.Tavern
{
    /// <summary>
    /// Сервис определения положения относительно таверны
    /// </summary>
    public interface ITavernLocationService
    {
        bool IsPlayerInsideTavern();
        /// <summary>
        /// Checks any position, while IsPlayerInsideTavern answers the same question for the player
        /// only.
        /// </summary>
        bool IsPositionInsideTavern(Vector3 position);
        Vector3 GetTavernEntrancePosition();
        Vector3 GetTavernExitPosition();
    }
}
