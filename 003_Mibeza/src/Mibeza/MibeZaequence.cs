/*
 * Switches the user's point of view between their own avatar and another cast avatar.
 * TransitionFXUp plays the sound and reveal effects and ramps the world transition up; the rig's
 * point of view is then switched, and TransitionFXDown ramps it back down and runs the reveal-out.
 * Switching back to the user reverses the avatar roles. When voiceAlternativeInput is configured
 * and not bypassed, only a popup is shown and no switch happens. Awake caches the managers, and
 * TimelineCR fetches the user avatar before the transition runs.
 */
using UnityEngine;
using System.Collections;
using Mibeza.Avatars;
using Mibeza.Utility;
using Mibeza.Audio;
using Mibeza.VR;
using Avatar = Mibeza.Avatars.Avatar;

namespace Mibeza
{
	public class MibeZaequence : Sequence
	{
		#region Switch properties
		[ReadOnly]
		public bool switchBackToUser;

		[ReadOnly]
		public string avatarToEmbody;

		[ReadOnly]
		public PlayerRig.PoVMode poVMode;

		[ReadOnly]
		public bool bypassVoiceAlternateInput;
		#endregion

		private Avatar userAvatar;
		private AvatarManager avatarManager;
		private PlayerRigManager playerRigManager;
		private ScreenFade screenFade;

		#region MonoBehaviour Functions
		void Awake()
		{
			avatarManager = AvatarManager.Instance;
			playerRigManager = PlayerRigManager.Instance;
			screenFade = ScreenFade.Active;
		}

		protected override IEnumerator TimelineCR()
		{
			Initialise();
			yield return PelnetroCR();
		}

		void Initialise()
		{
			userAvatar = avatarManager.GetUserAvatar();
		}
		#endregion

		#region IEnumerators
		/// <summary>
		/// Moves everything towards the character embodied.
		/// </summary>
		/// <param name="fromAvatar">From avatar.</param>
		/// <param name="toAvatar">To avatar.</param>
		public static IEnumerator TransitionFXUp(Avatar fromAvatar, Avatar toAvatar)
		{
			AudioController.Instance.PlayUI(UISounds.Pelnetro);

			var toReveal = toAvatar.GetComponent<Reveal>();
			toReveal?.EmbodyIn();

			yield return new WaitForSeconds(1.0f);

			TransitionManager.WorldTransition(PlayerRigManager.Instance.ActiveRig.GetComponentInChildren<PelnetropingCameraFX>(), 1f, true);

			var fromReveal = fromAvatar.GetComponent<Reveal>();
			fromReveal?.EmbodyIn();

			yield return new WaitForSeconds(1.5f);
		}

		/// <summary>
		/// Fade the character out, unveiling what is behind.
		/// </summary>
		/// <param name="fromAvatar">From avatar.</param>
		/// <param name="toAvatar">To avatar.</param>
		public static IEnumerator TransitionFXDown(Avatar fromAvatar, Avatar toAvatar)
		{
			var fromReveal = fromAvatar.GetComponent<Reveal>();

			// With photosensitivity set, the preparation step is skipped for both avatars, while
			// the world transition and the reveal-out still run.
			if (!ConfigManager.GetBool("photosensitivity", false))
			{
				var toReveal = toAvatar.GetComponent<Reveal>();
				toReveal?.PrepEmbodyOut();

				fromReveal?.PrepEmbodyOut();
			}

			TransitionManager.WorldTransition(PlayerRigManager.Instance.ActiveRig.GetComponentInChildren<PelnetropingCameraFX>(), 0f, false);

			yield return new WaitForSeconds(0.4f);

			var toReveal2 = toAvatar.GetComponent<Reveal>();
			toReveal2?.EmbodyOut();

			// Waits on the source avatar's reveal-out coroutine. With no Reveal component it
			// yields null and finishes one frame later.
			yield return fromReveal?.EmbodyOutCR();
		}

		protected IEnumerator PelnetroCR()
		{
			if (ConfigManager.GetBool("voiceAlternativeInput", false) && !bypassVoiceAlternateInput)
			{
				var popup = new SystemUIManager.PopupOptions(
					Localisation.GetText("dialog/voiceAltInput/title", true),
					Localisation.GetText("dialog/voiceAltInput/pelnetro", true),
					Localisation.GetText("CONTINUE", true));

				var systemUI = FindObjectOfType<SystemUIManager>();

				if (systemUI)
				{
					yield return systemUI.ShowCR(SystemUIManager.UIType.FitText, popup);
				}

				// Ends the sequence after the popup without switching the point of view. If no
				// SystemUIManager is found, it ends at once.
				yield break;
			}

			Avatar otherAvatar;
			if (!switchBackToUser)
			{
				otherAvatar = avatarManager.GetAvatar(avatarToEmbody);
			}
			else
			{
				// Switching back uses whichever avatar the rig currently sees through.
				otherAvatar = playerRigManager.ActiveRig.CurrentPoVAvatar;
			}

			if (!switchBackToUser)
			{
				yield return TransitionFXUp(userAvatar, otherAvatar);
				playerRigManager.ActiveRig.SwitchToAvatarsPoV(avatarManager.GetAvatar(avatarToEmbody), poVMode);
				if (!AppSettings.Features.VR)
				{
					userAvatar.Animate(AvatarAnimation.Idle, false);
					userAvatar.LookAt(otherAvatar);
				}
				yield return TransitionFXDown(userAvatar, otherAvatar);
			}
			else
			{
				AudioController.Instance.PlayUI(UISounds.Pelnetro);

				yield return TransitionFXUp(otherAvatar, userAvatar);
				playerRigManager.ActiveRig.SwitchToAvatarsPoV(userAvatar, PlayerRig.PoVMode.Embodied);
				yield return TransitionFXDown(otherAvatar, userAvatar);
			}
		}
		#endregion
	}
}
