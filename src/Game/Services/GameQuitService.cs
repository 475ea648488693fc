using UnityEngine;

namespace Game.Services
{
    /// <summary>
    /// Реализация сервиса выхода из игры
    /// </summary>
    public sealed class GameQuitService : IGameQuitService
    {
        /// <summary>
        /// Закрывает игру
        /// </summary>
        public void Quit()
        {
            // Application.Quit has no effect in the Unity editor and only closes built players.
            Application.Quit();
        }
    }
}
