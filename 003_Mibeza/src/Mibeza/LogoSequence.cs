/*
 * Plays a startup logo video over a loaded environment with a version label. On VR builds it then
 * shows an onboarding tutorial to users who have not finished onboarding. The logo is skipped when
 * it has already played in this run (static logoDisplayed) and the user profile has agreed to the
 * EULA. The tutorial runs a countdown loop and fires a ghost-hand hint after each interval until
 * the continue button sets userReacted.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine.Video;
using TMPro;
using Mibeza.UI;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Mibeza
{
	public class LogoSequence : Sequence
	{
		public VideoPlayer video;
		public MeshRenderer videoMesh;
		public TextMeshProUGUI versionText;
		public AssetReference environmentRef;

		public static bool logoDisplayed;
		public float distance = 3;
		[SerializeField] [Header("Tutorial")] private float activateInterval = 3f;
		[SerializeField] private DialogUI tutorialPanel;

		[SerializeField]
		private Animator ghostHandAnimator;

		private bool userReacted;
		[SerializeField] private Button continueButton;

		/// <summary>
		/// Disables UI menus as a side effect on every call, whether or not the sequence is
		/// skipped.
		/// </summary>
		public override bool ShouldSkip()
		{
			ApplicationUI.allowUIMenus = false;
			return logoDisplayed && (UserProfileManager.Instance?.userProfile).UserHasAgreedTo("eula");
		}

		protected override IEnumerator TimelineCR()
		{
			AppSettings.HardPauseAllowed = false;
			yield return ScreenFade.Active.FadeOutCR(.5f);
			yield return EnvironmentManager.Instance.LoadEnvironment(environmentRef);
			
			yield return ScreenFade.Active.FadeInCR(.5f);
			// The continue button ends the tutorial reminder loop through CompleteReminder.
			continueButton.onClick.AddListener(() => CompleteReminder());
			versionText.DOFade(1, .3f).From(0);
			versionText.text = Application.productName 
				+ " V" + Application.version 
				+ " B" + BuildInfo.BUNDLE_VERSION
				+ " D" + BuildInfo.DLC_Profile[0]
				+ " " + BuildInfo.BUILD_TIME
				+ "<br>(c) Northwind Studio 2020-" + System.DateTime.Now.Year;
			// The mesh stays hidden until the player is prepared or has passed frame 1. Playback
			// is then paused, the mesh is shown, and playback resumes.
			videoMesh.enabled = false;
			// SFXVolume is stored as 0 to 100 and scaled to 0 to 1. For example, 80 gives 0.8, and
			// a missing value gives the default 100, which is 1.
			float soundVolume =  ConfigManager.GetNumber("SFXVolume", 100) / 100f;
			video.SetDirectAudioVolume(0,soundVolume);
			video.Play();

			while (!video.isPrepared && video.frame < 2)
			{
				yield return null;
			}

			video.Pause();
			videoMesh.enabled = true;
			video.Play();
			logoDisplayed = true;
			// Pressing the trigger cuts the logo video short. logoDisplayed is already true by
			// this point.
			while (video.isPlaying && !BSInput.Current.GetDown(ButtonType.Trigger))
				yield return null;
			video.Stop();
			versionText.DOFade(0f,.3f);

			if (AppSettings.Features.VR)
			{
				if (!(UserProfileManager.Instance.userProfile != null && UserProfileManager.Instance.userProfile.HasCompletedOnboarding()))
				{
					yield return tutorialPanel.ShowCR();
					yield return RunUserReminder();
					yield return tutorialPanel.HideCR();
				}
			}
		}

		/// <summary>
		/// Each round waits activateInterval seconds before showing the hint. With the default of
		/// 3, the hint fires at about 3, 6 and 9 seconds until the user reacts.
		/// </summary>
		private IEnumerator RunUserReminder()
		{
			while (!userReacted)
			{
				yield return Countdown();
				if (!userReacted)
				{
					ghostHandAnimator.SetTrigger("ClickReminder");
				}
			}
		}

		private IEnumerator Countdown()
		{
			float normalizedTime = 0f;
			while (normalizedTime <= 1f)
			{
				// Progress is normalised by the interval. At 60 fps with a 3-second interval, each
				// frame adds about 0.0056, so the countdown ends once the total passes 1.
				normalizedTime += Time.deltaTime / activateInterval;
				if (userReacted)
				{
					yield break;
				}
				yield return null;
			}
		}

		public void CompleteReminder()
		{
			userReacted = true;
		}
	}
}
