/*
 * Profile dialog showing sign-in state, organisation name and the chosen avatar. Start wires the
 * close button to hide the dialog and then invoke onComplete. It wires logout to sign out of the
 * reporting handler, reset the profile manager, hide, and restart the app, then calls Init.
 * Populate fills the texts and avatar from UserProfileManager and AppSettings. It returns without
 * changing anything when there is no reporting handler or demo mode is on.
 */
using Mibeza;
using Mibeza.Avatars;
using Mibeza.UI;
using Mibeza.Utility;
using System;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class UserProfileMenuUI : DialogUI
{
	[SerializeField]
	private Button closeButton;

	[FormerlySerializedAs("messageText")]
	[SerializeField]
	private TMPro.TextMeshProUGUI loggedInCustomisedText;

	[FormerlySerializedAs("status")]
	[SerializeField]
	private TMPro.TextMeshProUGUI accountNameText;

	[SerializeField]
	private GameObject loggedInUI;

	[SerializeField]
	private GameObject loggedOutUI;

	[SerializeField]
	private Button logoutButton;

	[SerializeField]
	private Image userAvatarImage;

	[SerializeField]
	private GameObject noAvatarSelectedObject;

	[SerializeField]
	private TMPro.TextMeshProUGUI selectAvatarButtonText;

	private void Start()
	{
		closeButton.onClick.AddListener(delegate
		{
			Hide(delegate
			{
				onComplete?.Invoke();
			});
		});
		// Sign-out and the profile reset happen before hiding, and the app restart runs only in
		// Hide's completion callback.
		logoutButton.onClick.AddListener(delegate
		{
			ReportingManager.Handler?.SignOut();
			Singleton<UserProfileManager>.Instance.Reset();
			Hide(delegate
			{
				ApplicationLauncher.RestartApp();
			});
		});
		Init();
	}

	private void SetUIState(bool loggedIn)
	{
		loggedOutUI.SetActive(!loggedIn);
		loggedInUI.SetActive(loggedIn);
	}

	public void Populate()
	{
		if (ReportingManager.Handler == null || AppSettings.DemoMode)
		{
			return;
		}
		UserProfileManager instance = Singleton<UserProfileManager>.Instance;
		SetUIState(instance.UserSignedIn);
		if (instance.UserSignedIn)
		{
			// A non-empty classLearnerId selects the class-specific status text. The log-out
			// instruction is appended after a <br> line break, and the {{userName}} and
			// {{className}} placeholders are then filled.
			string text = (string.IsNullOrEmpty(instance.userProfile.userSessionConfig.classLearnerId) ? Localisation.GetText("settings/userProfile/loggedIn/status") : Localisation.GetText("settings/userProfile/loggedInWithClass/status"));
			text = text + "<br>" + Localisation.GetText("settings/userProfile/loggedIn/logOutInstruction");
			text = text.Replace("{{userName}}", instance.userProfile.displayName);
			text = text.Replace("{{className}}", instance.userProfile.userSessionConfig.className);
			loggedInCustomisedText.text = text;
		}
		// The organisation line is filled whether or not a user is signed in.
		string organisationText = Localisation.GetText("settings/userProfile/organisation");
		organisationText = organisationText.Replace("{{accountName}}", AppSettings.Persistent.displayName);
		accountNameText.text = organisationText;
		string userAvatarName = Singleton<UserProfileManager>.Instance.userProfile.GetUserAvatarName();
		Sprite sprite = null;
		if (!string.IsNullOrEmpty(userAvatarName))
		{
			// An unknown avatar id yields a null sprite through ?., so the no-avatar placeholder
			// shows even though the button says change avatar.
			sprite = Singleton<AvatarManager>.Instance.avatarBank.GetAvatarInfoByID(userAvatarName)?.avatarSelectionImage;
			userAvatarImage.sprite = sprite;
			selectAvatarButtonText.text = Localisation.GetText("settings/userProfile/changeAvatar");
		}
		else
		{
			selectAvatarButtonText.text = Localisation.GetText("settings/userProfile/pickAvatar");
		}
		userAvatarImage.gameObject.SetActive(sprite != null);
		noAvatarSelectedObject.SetActive(sprite == null);
	}

	public void Init()
	{
	}
}
