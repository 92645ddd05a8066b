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
        /// <summary>
        /// The profile: the signed-in texts with the log-out button, the signed-out text, the
        /// organisation, the avatar (or its placeholder) with the change-avatar button, and close.
        /// </summary>
        static UserProfileMenuUI UserProfile(Transform panels, out Button changeAvatar)
        {
            var profile = Panel<UserProfileMenuUI>(panels, "UserProfile");
            profile.transform.Find("Title").GetComponent<TMPro.TextMeshProUGUI>().text = Localisation.GetText("menu/profile");
            var loggedIn = Views.Object("LoggedIn", profile.transform);
            Views.Set(profile, "loggedInUI", loggedIn);
            Views.Set(profile, "loggedInCustomisedText", Views.Text(loggedIn.transform, "Status"));
            Views.Set(profile, "logoutButton", Views.Button(loggedIn.transform, "Logout", Localisation.GetText("settings/userProfile/logOut")));
            var loggedOut = Views.Object("LoggedOut", profile.transform);
            Views.Text(loggedOut.transform, "Status", Localisation.GetText("settings/userProfile/loggedOut/status"));
            Views.Set(profile, "loggedOutUI", loggedOut);
            Views.Set(profile, "accountNameText", Views.Text(profile.transform, "Organisation"));
            Views.Set(profile, "userAvatarImage", Views.Add<Image>(profile.transform, "Avatar"));
            Views.Set(profile, "noAvatarSelectedObject", Views.Object("NoAvatar", profile.transform));
            changeAvatar = Views.Button(profile.transform, "ChangeAvatar", Localisation.GetText("settings/userProfile/changeAvatar"));
            Views.Set(profile, "selectAvatarButtonText", changeAvatar.GetComponentInChildren<TMPro.TextMeshProUGUI>());
            Views.Set(profile, "closeButton", Views.Button(profile.transform, "Close", Localisation.GetText("CLOSE")));
            return profile;
        }

        /// <summary>
        /// The PIN sign-in: the code keyboard and the spinner shown while the code is checked.
        /// </summary>
        static PopupUI Pincode(Transform panels)
        {
            var popup = Panel<DialogUI>(panels, "Pincode");
            var pincode = popup.gameObject.AddComponent<PincodeRedeem>();
            Views.Set(pincode, "codeEntryUI", LaunchPrefabs.Keyboard(popup.transform, "CodeEntry", "dialog/codeEntry/header"));
            Views.Set(pincode, "spinner", LaunchPrefabs.Spinner(popup.transform));
            return popup;
        }
    }
}
