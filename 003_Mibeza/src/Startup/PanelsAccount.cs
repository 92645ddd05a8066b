using Mibeza.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza.Startup
{
    /// <summary>
    /// The account panels of ApplicationUI: the user profile and the PIN sign-in.
    /// </summary>
    public static partial class ApplicationUIPrefab
    {
        static UserProfileMenuUI UserProfile(Transform panels, out Button changeAvatar)
        {
            var profile = Panel<UserProfileMenuUI>(panels, "UserProfile");
            changeAvatar = Views.Button(profile.transform, "ChangeAvatar", Localisation.GetText("settings/userProfile/changeAvatar"));
            return profile;
        }

        static PopupUI Pincode(Transform panels)
        {
            var popup = Panel<DialogUI>(panels, "Pincode");
            popup.gameObject.AddComponent<PincodeRedeem>();
            return popup;
        }
    }
}
