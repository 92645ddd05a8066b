/*
 * Shows or hides the listed renderers whenever AvatarManager toggles avatar visibility, optionally
 * inverted.
 */
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza.Avatars
{
    public class ToggleWithAvatar : MonoBehaviour
    {
        [SerializeField] private Renderer[] renderers;
        [SerializeField] private bool startDisabled;
        [SerializeField] private bool invert;

        private void Start()
        {
            AvatarManager.Instance.OnAvatarVisibilityToggled.AddListener(HandleAvatarVisibilityToggled);

            // Applies a hidden state at start; with invert set this enables the renderers instead.
            if (startDisabled)
                HandleAvatarVisibilityToggled(false);
        }

        private void OnDestroy()
        {
            // Checks IsInstantiated so teardown does not go through AvatarManager.Instance when no
            // manager exists.
            if (AvatarManager.IsInstantiated)
                AvatarManager.Instance.OnAvatarVisibilityToggled.RemoveListener(HandleAvatarVisibilityToggled);
        }

        private void HandleAvatarVisibilityToggled(bool show)
        {
            foreach (Renderer renderer in renderers)
                renderer.enabled = invert ? !show : show;
        }
    }
}
