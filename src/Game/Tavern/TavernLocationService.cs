using System;
using Game.Characters.Player;
using UnityEngine;
using Zenject;

namespace Game.Tavern
{
    /// <summary>
    /// Реализация сервиса определения местоположения персонажей относительно таверны.
    /// </summary>
    public class TavernLocationService : ITavernLocationService, IInitializable, IDisposable
    {
        /// <summary>
        /// Interior space sits below this height. A position counts as inside only when Y is
        /// strictly below -150, so exactly -150 counts as outside.
        /// </summary>
        private const float TAVERN_Y_THRESHOLD = -150f;

        private readonly TavernEntranceController _entranceController;
        private readonly TavernExitTrigger _exitTrigger;
        private readonly PlayerView _playerView;
        private bool _isPlayerInsideTavern;

        public TavernLocationService(
            TavernEntranceController entranceController,
            TavernExitTrigger exitTrigger,
            PlayerView playerView)
        {
            _entranceController = entranceController;
            _exitTrigger = exitTrigger;
            _playerView = playerView;
        }

        /// <summary>
        /// Подписывается на события входа и выхода из таверны.
        /// </summary>
                public void Initialize()
        {
            if (_entranceController != null)
            {
                _entranceController.OnPlayerEnteredTavern += OnPlayerEnteredTavern;
            }

            if (_exitTrigger != null)
            {
                _exitTrigger.OnPlayerExitedTavern += OnPlayerExitedTavern;
            }
        }

        /// <summary>
        /// Отписывается от событий входа и выхода.
        /// </summary>
                public void Dispose()
        {
            if (_entranceController != null)
            {
                _entranceController.OnPlayerEnteredTavern -= OnPlayerEnteredTavern;
            }

            if (_exitTrigger != null)
            {
                _exitTrigger.OnPlayerExitedTavern -= OnPlayerExitedTavern;
            }
        }

        /// <summary>
        /// Проверяет, находится ли игрок внутри таверны.
        /// </summary>
        /// <returns>True, если игрок внутри таверны.</returns>
                public bool IsPlayerInsideTavern()
        {
            // Position is checked first whenever a player view exists. The event-driven flag is
            // used only without one, and it is false until an enter event arrives.
            if (_playerView != null)
            {
                return IsPositionInsideTavern(_playerView.transform.position);
            }

            return _isPlayerInsideTavern;
        }

        /// <summary>
        /// Проверяет, находится ли позиция внутри таверны по порогу Y.
        /// </summary>
        /// <param name="position">Позиция для проверки.</param>
        /// <returns>True, если позиция внутри таверны.</returns>
                public bool IsPositionInsideTavern(Vector3 position)
        {
            return position.y < TAVERN_Y_THRESHOLD;
        }

        /// <summary>
        /// Получает позицию входа в таверну.
        /// </summary>
        /// <returns>Vector3 с позицией входа, или Vector3.zero если вход не найден.</returns>
                public Vector3 GetTavernEntrancePosition()
        {
            // Prefers the marker, then the controller's own position. Vector3.zero stands for "no
            // entrance" but is also a valid world point.
            if (_entranceController != null && _entranceController.markerPosition != null)
            {
                return _entranceController.markerPosition.position;
            }

            if (_entranceController != null)
            {
                return _entranceController.transform.position;
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Получает позицию выхода из таверны.
        /// </summary>
        /// <returns>Vector3 с позицией выхода, или Vector3.zero если выход не найден.</returns>
                public Vector3 GetTavernExitPosition()
        {
            // Same fallback order as the entrance: marker, then the trigger's transform, then
            // Vector3.zero.
            if (_exitTrigger != null && _exitTrigger.markerPosition != null)
            {
                return _exitTrigger.markerPosition.position;
            }

            if (_exitTrigger != null)
            {
                return _exitTrigger.transform.position;
            }

            return Vector3.zero;
        }

        /// <summary>
        /// Обработчик события входа игрока в таверну.
        /// </summary>
        private void OnPlayerEnteredTavern()
        {
            _isPlayerInsideTavern = true;
        }

        /// <summary>
        /// Обработчик события выхода игрока из таверны.
        /// </summary>
        private void OnPlayerExitedTavern()
        {
            _isPlayerInsideTavern = false;
        }
    }
}
