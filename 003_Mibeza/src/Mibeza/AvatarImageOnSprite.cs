/*
 * Shows the current user's avatar close-up on this object once, in Awake: it sets a SpriteRenderer
 * if one is attached and a UI Image otherwise, and does nothing if the avatar bank has no entry
 * for the profile's avatar name.
 */
using Mibeza.Avatars;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza
{
    public class AvatarImageOnSprite : MonoBehaviour
    {
        private void Awake()
        {
            AvatarBank.AvatarInfo avatarInfo = AvatarManager.Instance.avatarBank.GetAvatarInfoByID(UserProfileManager.Instance.userProfile.GetUserAvatarName());
            if (avatarInfo == null)
            {
                return;
            }
            // The SpriteRenderer is preferred; the Image fallback is only reached when no
            // SpriteRenderer is attached.
            var spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                spriteRenderer.sprite = avatarInfo.closeupImage;
                return;
            }
            GetComponent<Image>().sprite = avatarInfo.closeupImage;
        }
    }
}
