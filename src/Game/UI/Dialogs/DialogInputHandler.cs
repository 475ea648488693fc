/*
 * Each frame while a dialog is active, advances it on Space, Return or keypad Enter and ends it on
 * Escape. Both checks run in the same frame, so an advance key and Escape pressed together advance
 * the dialog and then end it. Unlike the button, this path does not check CanAdvance before
 * advancing.
 */
using Game.Dialogs.Application;
using UnityEngine;
using Zenject;

namespace Game.UI.Dialogs
{
    public sealed class DialogInputHandler : ITickable
    {
        private readonly IDialogService _dialogService;

        public DialogInputHandler(IDialogService dialogService)
        {
            _dialogService = dialogService;
        }

        public void Tick()
        {
            if (!_dialogService.HasActiveDialog) return;

            if (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                _dialogService.Advance();
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                _dialogService.EndDialog();
            }
        }
    }
}
