using Cysharp.Threading.Tasks;
using Game.Services;
using Game.Weapons.Signals;
using Core.FPC;
using Core.FPC.Data;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Hud
{
    /// <summary>
    /// HUD-контроллер stamina полоски спринта
    /// Полоска видна, пока спринт включён, показывает текущий запас выносливости
    /// </summary>
    public sealed class StaminaBarController : ITickable
    {
        private FirstPersonController _firstPersonController;
        
        private VisualElement _root;
        private ProgressBar _staminaBar;
        private VisualElement _staminaBarFill; // Элемент заполнения для изменения цвета
        private VisualElement _cooldownOverlay; // Overlay для кулдауна
        private Label _cooldownLabel; // Текст времени кулдауна
        private bool _lastCooldownState;
        private bool _lastIsSprinting;
        private float _lastStaminaValue = -1f;
        private float _lastCooldownValue = -1f;

        public StaminaBarController(
            FirstPersonController firstPersonController)
        {
            _firstPersonController = firstPersonController;
        }

        /// <summary>
        /// Инициализирует UI элементы из визуального дерева
        /// </summary>
        public void InitializeUI(VisualElement root)
        {
            _root = root;
            
            // Получаем prograss bar елемент
            _staminaBar = root.Q<ProgressBar>("stamina-bar");

            // Получаем overlay для кулдауна
            _cooldownOverlay = root.Q<VisualElement>("cooldown-overlay");

            // Получаем label для времени кулдауна
            _cooldownLabel = root.Q<Label>("cooldown-label");

            if (_staminaBar == null)
            {
                Debug.LogError("[StaminaBarController] Stamina bar not found in UXML!");
                return;
            }

            // Находим элемент заполнения внутри ProgressBar
            _staminaBarFill = _staminaBar.Q<VisualElement>(null, "unity-progress-bar__progress");
            if (_staminaBarFill == null)
            {
                Debug.LogError("[StaminaBarController] Stamina bar fill element not found!");
            }

            // Обновляем начальное состояние
            Refresh();
        }

        /// <summary>
        /// Обновление UI (вызывается каждый кадр через ITickable)
        /// </summary>
        public void Tick()
        {
            // Does nothing until the UI is bound and the controller's DataHelper exists.
            if (_root == null || _firstPersonController?.DataHelper == null) return;

            SprintData sprintData = _firstPersonController.DataHelper.SprintData;
            
            // Обновляем видимость полоски (UI док всегда виден в сцене, но внутренняя видимость kontrollеrится)
            if (!sprintData.enableSprint)
            {
                // Sprint off hides the whole document root, and the cached values are left
                // untouched.
                _root.style.display = DisplayStyle.None;
                return;
            }
            _root.style.display = DisplayStyle.Flex;
            
            // Обновляем значение stamina bar (с кэшированием)
            float normalizedSprintRemaining = sprintData.sprintRemaining / sprintData.sprintDuration;
            bool isInCooldown = _firstPersonController.DataHelper.IsSprintCooldown;
            // Example: 2 seconds left of a 4 second reset gives 0.5, which the overlay uses as its
            // opacity.
            float normalizedCooldownRemaining = isInCooldown ? (sprintData.sprintCooldownRemaining / sprintData.sprintCooldownReset) : 0f;
            bool isCurrentlySprinting = _firstPersonController.DataHelper.IsSprinting;
            
            // Обновляем значения только если они изменились
            if (Mathf.Abs(_lastStaminaValue - normalizedSprintRemaining) > 0.001f)
            {
                // _staminaBar is not null-checked here; InitializeUI returns before Refresh when
                // the bar is missing, but Tick still runs.
                _staminaBar.value = normalizedSprintRemaining * 100f; // ProgressBar ожидает 0-100
                _lastStaminaValue = normalizedSprintRemaining;
            }
            
            // Обновляем цвет заполнения в зависимости от спринта
            if (_lastIsSprinting != isCurrentlySprinting)
            {
                UpdateSprintColor(isCurrentlySprinting);
                _lastIsSprinting = isCurrentlySprinting;
            }
            
            // Обновляем overlay кулдауна только если изменилось состояние или значение
            if (_lastCooldownState != isInCooldown || Mathf.Abs(_lastCooldownValue - normalizedCooldownRemaining) > 0.001f)
            {
                UpdateCooldownDisplay(isInCooldown, normalizedCooldownRemaining, sprintData.sprintCooldownRemaining);
                _lastCooldownState = isInCooldown;
                _lastCooldownValue = normalizedCooldownRemaining;
            }
        }

        /// <summary>
        /// Обновляет цвет полоски в зависимости от активности спринта
        /// </summary>
        private void UpdateSprintColor(bool isSprinting)
        {
            if (_staminaBarFill == null) return;

            if (isSprinting)
            {
                _staminaBarFill.style.backgroundColor = new Color(0.4f, 1f, 0.4f);
            }
            else
            {
                // StyleKeyword.Null clears the inline colour so the USS colour applies again.
                _staminaBarFill.style.backgroundColor = StyleKeyword.Null;
            }
        }

        /// <summary>
        /// Обновляет отображение кулдауна (overlay и текст)
        /// </summary>
        private void UpdateCooldownDisplay(bool isInCooldown, float normalizedCooldownRemaining, float remainingSeconds)
        {
            // Without an overlay the label is never updated either, even if it exists.
            if (_cooldownOverlay == null) return;

            if (isInCooldown)
            {
                // Показываем overlay кулдауна с текущим значением
                _cooldownOverlay.style.display = DisplayStyle.Flex;
                _cooldownOverlay.style.opacity = normalizedCooldownRemaining;
                
                // Показываем текст с оставшимся временем
                if (_cooldownLabel != null)
                {
                    // One decimal place, for example "2.3s".
                    _cooldownLabel.text = $"{remainingSeconds:F1}s";
                    _cooldownLabel.style.display = DisplayStyle.Flex;
                }
            }
            else
            {
                // Скрываем overlay
                _cooldownOverlay.style.display = DisplayStyle.None;
                
                // Скрываем текст
                if (_cooldownLabel != null)
                {
                    _cooldownLabel.style.display = DisplayStyle.None;
                }
            }
        }

        /// <summary>
        /// Обновить UI напрямую
        /// </summary>
        public void Refresh()
        {
            if (_root == null || _firstPersonController?.DataHelper == null) return;

            SprintData sprintData = _firstPersonController.DataHelper.SprintData;
            
            if (!sprintData.enableSprint)
            {
                _root.style.display = DisplayStyle.None;
                return;
            }
            _root.style.display = DisplayStyle.Flex;
            
            // Same calculation as Tick. Writing every value without the change checks, then
            // setting the caches, keeps Tick from redrawing the same state next frame.
            float normalizedSprintRemaining = sprintData.sprintRemaining / sprintData.sprintDuration;
            bool isInCooldown = _firstPersonController.DataHelper.IsSprintCooldown;
            float normalizedCooldownRemaining = isInCooldown ? (sprintData.sprintCooldownRemaining / sprintData.sprintCooldownReset) : 0f;
            bool isCurrentlySprinting = _firstPersonController.DataHelper.IsSprinting;

            if (_staminaBar != null)
            {
                _staminaBar.value = normalizedSprintRemaining * 100f; // ProgressBar ожидает 0-100
            }
            
            // Обновляем цвет заполнения в зависимости от спринта
            UpdateSprintColor(isCurrentlySprinting);

            // Обновляем overlay кулдауна
            UpdateCooldownDisplay(isInCooldown, normalizedCooldownRemaining, sprintData.sprintCooldownRemaining);

            _lastStaminaValue = normalizedSprintRemaining;
            _lastCooldownValue = normalizedCooldownRemaining;
            _lastCooldownState = isInCooldown;
            _lastIsSprinting = isCurrentlySprinting;
        }
    }
}
