/*
 * Writes Application.version into the root's version-label element and logs it. If the label is
 * missing, it only warns and leaves the UI unchanged.
 */
using UnityEngine;
using UnityEngine.UIElements;

namespace Game.UI.Hud
{
    public sealed class VersionController
    {
        public void InitializeUI(VisualElement root)
        {
            var versionLabel = root.Q<Label>("version-label");
            if (versionLabel == null)
            {
                Debug.LogWarning("[VersionController] version-label not found in UXML.");
                return;
            }

            var version = Application.version;
            versionLabel.text = version;

            Debug.Log($"Application version: {version}");
        }
    }
}
