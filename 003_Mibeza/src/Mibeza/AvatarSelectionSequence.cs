using System.Collections;
using System.Linq;
using Mibeza.Avatars;
using Mibeza.UI;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Lets the user pick their avatar from the bank's allowed user avatars. A pick changes the
    /// user's avatar and leaves through "exit"; the back button (when enabled) goes back.
    /// </summary>
    public class AvatarSelectionSequence : Sequence
    {
        public AvatarSelectionUI avatarSelectionUI;

        private bool finished;
        private bool wentBack;

        protected override IEnumerator TimelineCR()
        {
            finished = false;
            wentBack = false;
            var popup = avatarSelectionUI.GetComponent<PopupUI>();

            avatarSelectionUI.OnSelection(avatar =>
            {
                popup.Hide(() =>
                {
                    StartCoroutine(AvatarManager.Instance.ChangeUserAvatarCR(avatar, () => finished = true));
                });
            });
            avatarSelectionUI.OnCancel(() =>
            {
                popup.Hide(() =>
                {
                    wentBack = true;
                    finished = true;
                });
            });

            // Populate comes before Show, because the panel's OnEnable needs what Populate sets up.
            avatarSelectionUI.Populate(AvatarManager.Instance.AllowedUserAvatarsFromBank().ToArray());
            avatarSelectionUI.SetBackButton(avatarSelectionUI.backButtonEnabled);
            popup.Show();

            yield return new WaitUntil(() => finished);

            avatarSelectionUI.CleanUp();
            if (wentBack)
                nodeOwner?.OnBack();
        }
    }
}
