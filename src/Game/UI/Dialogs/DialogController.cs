/*
 * Binds a UI Toolkit dialog panel to DialogViewModel and forwards clicks on the next button to
 * IDialogService. InitializeUI must be called with the panel root; until then Show and Hide do
 * nothing and IsOpen returns false. Showing the panel makes the cursor visible and unlocked, and
 * hiding it hides and locks the cursor. Reactive subscriptions are collected and released together
 * in Dispose.
 */
using Game.Dialogs.Application;
using UniRx;
using UnityEngine;
using UnityEngine.UIElements;
using Zenject;

namespace Game.UI.Dialogs
{
    public sealed class DialogController : IInitializable, System.IDisposable
    {
        private readonly DialogViewModel _viewModel;
        private readonly IDialogService _dialogService;

        private VisualElement _root;
        private Label _speakerLabel;
        private Label _lineLabel;
        private Button _nextButton;

        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        public DialogController(DialogViewModel viewModel, IDialogService dialogService)
        {
            _viewModel = viewModel;
            _dialogService = dialogService;
        }

        public void Initialize()
        {
        }

        public void Dispose()
        {
            _disposables?.Dispose();
        }

        /// <summary>
        /// Elements are looked up by name, and any that are missing are skipped rather than causing
        /// an error. Each call adds another click handler and another set of subscriptions.
        /// </summary>
        public void InitializeUI(VisualElement root)
        {
            _root = root;

            _speakerLabel = _root.Q<Label>("dialog-speaker");
            _lineLabel = _root.Q<Label>("dialog-text");
            _nextButton = _root.Q<Button>("dialog-next");

            if (_nextButton != null)
            {
                _nextButton.clicked += OnNext;
            }

            // A ReactiveProperty pushes its current value on subscribe, so visibility, labels and
            // the button are set from the view model's state right away.
            _viewModel.IsOpen.Subscribe(SetVisible).AddTo(_disposables);
            _viewModel.SpeakerText.Subscribe(v =>
            {
                if (_speakerLabel != null) _speakerLabel.text = v;
            }).AddTo(_disposables);

            _viewModel.LineText.Subscribe(v =>
            {
                if (_lineLabel != null) _lineLabel.text = v;
            }).AddTo(_disposables);

            _viewModel.CanAdvance.Subscribe(UpdateNextButton).AddTo(_disposables);

            // Forces the panel hidden and the cursor locked at the end, whatever IsOpen pushed
            // during subscription.
            Hide();
        }

        /// <summary>
        /// Advances when the active dialog can advance. Otherwise, including when no dialog is
        /// active, it ends the dialog.
        /// </summary>
        private void OnNext()
        {
            if (_dialogService.ActiveDialog != null && _dialogService.ActiveDialog.CanAdvance())
            {
                _dialogService.Advance();
                return;
            }

            _dialogService.EndDialog();
        }

        private void UpdateNextButton(bool canAdvance)
        {
            if (_nextButton == null) return;
            // The label switches between advancing and closing text to match what OnNext will do,
            // and the button stays enabled in both cases.
            _nextButton.text = canAdvance ? "Далее" : "Закрыть";
            _nextButton.SetEnabled(true);
        }

        private void SetVisible(bool isVisible)
        {
            if (isVisible)
            {
                Show();
                return;
            }
            Hide();
        }

        public void Show()
        {
            if (_root == null) return;
            _root.style.display = DisplayStyle.Flex;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
        }

        public void Hide()
        {
            if (_root == null) return;
            _root.style.display = DisplayStyle.None;
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
        }

        public bool IsOpen()
        {
            // Reads the inline style that Show and Hide set, so it reflects only visibility
            // changed through this class.
            return _root != null && _root.style.display == DisplayStyle.Flex;
        }
    }
}
