/*
 * Runs a quit confirmation window built from a UI Toolkit tree. InitializeUI binds the yes and no
 * buttons: yes asks the quit service to quit, and no hides the window. Show and Hide switch the
 * root's display and also unlock or lock the cursor and show or hide it, so the window changes
 * cursor state along with its visibility. Until InitializeUI has set the root, Show and Hide only
 * log a warning and return.
 */
using Game.Services;
using UnityEngine;
using UnityEngine.UIElements;

namespace Game.UI.QuitConfirm
{
    public sealed class QuitConfirmController : IQuitConfirmWindow
    {
        private readonly IGameQuitService _gameQuitService;

        private VisualElement _root;
        private Button _yesButton;
        private Button _noButton;

        public QuitConfirmController(IGameQuitService gameQuitService)
        {
            _gameQuitService = gameQuitService;
        }

        public void InitializeUI(VisualElement root)
        {
            _root = root;

            _yesButton = _root.Q<Button>("quit-confirm-yes");
            _noButton = _root.Q<Button>("quit-confirm-no");

            // When a named button is missing, the code falls back to document order. For example,
            // a tree with two unnamed buttons gets no as the first button and yes as the second.
            if (_yesButton == null || _noButton == null)
            {
                var allButtons = _root.Query<Button>().ToList();

                if (_noButton == null && allButtons.Count > 0)
                    _noButton = allButtons[0];

                if (_yesButton == null && allButtons.Count > 1)
                    _yesButton = allButtons[1];
            }

            if (_yesButton != null)
            {
                _yesButton.SetEnabled(true);
                _yesButton.RegisterCallback<ClickEvent>(_ => OnYes());
            }

            if (_noButton != null)
            {
                _noButton.SetEnabled(true);
                _noButton.RegisterCallback<ClickEvent>(_ => Hide());
            }

            Debug.Log($"[QuitConfirmController] InitializeUI yesFound={_yesButton != null}, noFound={_noButton != null}");

            // The window starts hidden, which also hides and locks the cursor.
            Hide();
        }

        private void OnYes()
        {
            Debug.Log("[QuitConfirmController] Yes clicked");
            _gameQuitService.Quit();
        }

        public void Show()
        {
            if (_root == null)
            {
                Debug.LogWarning("[QuitConfirmController] Show skipped, root is null");
                return;
            }

            _root.style.display = DisplayStyle.Flex;
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            Debug.Log("[QuitConfirmController] Show");
        }

        public void Hide()
        {
            if (_root == null)
            {
                Debug.LogWarning("[QuitConfirmController] Hide skipped, root is null");
                return;
            }

            _root.style.display = DisplayStyle.None;
            Cursor.visible = false;
            Cursor.lockState = CursorLockMode.Locked;
            Debug.Log("[QuitConfirmController] Hide");
        }

        public bool IsOpen()
        {
            // Reads the inline display set by Show and Hide, so it returns false before
            // InitializeUI and after Hide.
            return _root != null && _root.style.display == DisplayStyle.Flex;
        }
    }
}
