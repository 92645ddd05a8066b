/*
 * Moves the user and the cast into a new staging. Behind a fade or transition effect it loads the
 * environment only if its asset differs from the one already loaded, checks that the user's saved
 * avatar can still be loaded, swaps the cast, seats the user and cast avatars, places props, and
 * applies starting directions and triggers. It then hides the loading UI and reveals the scene
 * again. TimelineCR must pick the transition effect before SetStaging runs, because SetStaging
 * calls it whenever staging.fadeIn is set. The staging is recorded on the environment manager only
 * at the very end.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using DG.Tweening;
using Mibeza.Avatars;
using Mibeza.Utility;
using Mibeza.Audio;
using Mibeza.VR;
using Mibeza.UI;
using Avatar = Mibeza.Avatars.Avatar;

namespace Mibeza
{
	public class ChangeStagingSequence : Sequence
	{
		/// <summary>
		/// Shown read-only in the inspector. SetStaging receives it from TimelineCR, and
		/// CreateCastGroupFromCharacterInfo reads this field's characterInfo directly.
		/// </summary>
		[ReadOnly]
		public Staging staging;
		/// <summary>
		/// Used as the transition effect only if it implements ITransitionFX. Otherwise TimelineCR
		/// adds a FadeOutTransitionFX to this object.
		/// </summary>
		[ReadOnly]
		public MonoBehaviour transitionFXScript;

		/// <summary>
		/// Seconds TimelineCR waits after the staging is fully set up before the sequence moves on.
		/// </summary>
		public float delayBeforeContinuing = 3.0f;

		private ITransitionFX transitionFX;

		private const string MASTER_MIXER_NAME = "Master";

		public override bool AllowUserSkip()
		{
			return false;
		}

		/// <summary>
		/// Builds one CastMember per staging character, in order: avatarName becomes the member's
		/// character and avatarID its bankID. The array is sized to the character count, so every
		/// slot is filled.
		/// </summary>
		private Scenario.CastGroup CreateCastGroupFromCharacterInfo(string languageCode, CharacterInfo[] characterInfo)
		{
			var castGroup = new Scenario.CastGroup
			{
				languageCode = languageCode,
				cast = new CastMember[staging.characterInfo.Length]
			};

			var castIdx = 0;
			foreach (var character in staging.characterInfo)
			{
				castGroup.cast[castIdx++] = new()
				{
					character = character.avatarName,
					bankID = character.avatarID
				};
			}

			return castGroup;
		}

		private IEnumerator SetStaging(Staging staging)
		{
            UserProfileManager userProfileManager = UserProfileManager.Instance;
			AvatarManager avatarManager = AvatarManager.Instance;
			ScenarioManager scenarioManager = ScenarioManager.Instance;
			AudioController audioController = AudioController.Instance;
			ScriptTarget.Rescan();
			// Read before the environmental group is muted, so the fade at the end can restore it
			// to this configured level.
			float initialEnvironmentalVolume = audioController.mixer.GetConfigVolumeForGroup(Mixer.Group.Environmental);

			if (staging.fadeIn)
			{
				// Fade to black
				yield return transitionFX.TransitionFXUp(1f);
			}
			else
			{
				// Stagings without fadeIn use the plain screen fade instead. The matching reveal
				// at the end of this method runs only for fadeIn.
				yield return ScreenFade.Active.FadeOutCR();
			}

			// Show loading UI
			SystemUIManager.Show(SystemUIManager.UIType.Loading, new SystemUIManager.PopupOptions("", "", ""), 2.0f);

			// Fade out environment sound now
			audioController.mixer.Fade(Mixer.Group.Environmental, 0.0f, 0.5f);
			// Matches the 0.5 s mixer fade, so avatar and environment loading start only after the
			// environment sound is silent.
			yield return new WaitForSeconds(0.5f);

			// Check to see if the user has an avatar and if the avatar is loadable, if not then we
			// remove the user's avatar metadata so it can be set again afterwards
			bool resetUserAvatar = false;
            string currentAvatar = userProfileManager.userProfile.currentAvatar;
            // An empty name means no avatar was chosen, so nothing is checked and the avatar is
            // not reset.
            if (!string.IsNullOrEmpty(currentAvatar))
			{
				AvatarBank.AvatarInfo userAvatarInfo = avatarManager.avatarBank.GetAvatarInfoByID(currentAvatar);
				if (userAvatarInfo != null)
				{
					// The bank knows the avatar but it isn't loaded yet. It is loaded through
					// Addressables and the coroutine polls until the task completes; the result
					// itself isn't inspected.
					if (userAvatarInfo.loadedAvatar == null)
					{
						var loadAvatarStatus = AddressablesManager.LoadAvatarAsync(currentAvatar, true);
						yield return new WaitUntil(() => loadAvatarStatus.IsCompleted);
					}
				}
				else
				{
					// An ID missing from the bank clears the profile's avatar, and resetUserAvatar
					// then forces the User avatar to be unloaded below.
					Debug.LogWarning($"The user avatar {currentAvatar} cannot be used as we don't have the asset for it");
                    Singleton<UserProfileManager>.Instance.userProfile.ClearAvatar();
					resetUserAvatar = true;
				}
			}

			EnvironmentManager environmentManager = EnvironmentManager.Instance;
			// Make sure any previous state is cleaned up before loading the next
			if (environmentManager.LoadedEnvironmentRef == null)
			{
				// The environment is loaded when none is loaded yet, or when the loaded asset GUID
				// differs. Re-entering the same scene keeps the current environment as it is.
				yield return environmentManager.LoadEnvironment(staging.Scene);
			}
			else if (environmentManager.LoadedEnvironmentRef.AssetGUID != staging.Scene.AssetGUID)
			{
				yield return environmentManager.LoadEnvironment(staging.Scene);
			}

			// The ?. makes this a no-op in environments without a CameraLocationsManager.
			FindObjectOfType<CameraLocationsManager>()?.InstantiateCameraLocations();

			if (staging.resetUserAvatar || resetUserAvatar)
			{
				// Catch all - destroy the actual Avatar object as a fresh one will load in
                Singleton<AvatarManager>.Instance.UnloadAvatar("User");
				// Enable HandAvatar until an avatar is loaded in (otherwise our hands are invisible mid staging)
				Singleton<PlayerRigManager>.Instance.ShowDefaultHands(true);
			}

			// Change Cast
			if (scenarioManager.CurrentScenario)
			{
				Scenario.CastGroup castGroup = null;
				// Explicit character info on the staging overrides the scenario's cast for the
				// current language. The whole cast change is skipped when no scenario is current.
				if (staging.characterInfo == null ||
						staging.characterInfo.Length == 0)
				{
					castGroup = scenarioManager.CurrentScenario.GetCastGroupForLanguage(AppSettings.CurrentLanguageCode);
				}
				else
				{
					castGroup = CreateCastGroupFromCharacterInfo(AppSettings.CurrentLanguageCode, staging.characterInfo);
				}

				Singleton<AvatarManager>.Instance.LoadCast(castGroup.cast);
			}

			SetupUserAvatar(staging);
			SetupCastAvatars(staging);

			environmentManager.LoadAndPlaceProps(staging);

			// Inform UI elements they can reposition themselves again
			var positionForUsers = FindObjectsOfType<PositionForUser>();
			foreach (var pfu in positionForUsers)
			{
				pfu.SetPosition();
			}

			if (staging.spawnCrowdAvatars)
			{
				// The command is SPAWN_COMMAND, a colon, then the look target. For example, a
				// crowdLookTarget of Stage sends SPAWN_COMMAND + ":Stage".
				var crowdManager = ScriptTarget.Find("CrowdManager");
				if (crowdManager)
				{
					crowdManager.SetCommand(CrowdSpawner.SPAWN_COMMAND + ":" + staging.crowdLookTarget);
				}
				else
				{
					Debug.LogError("You're trying to spawn crowd but the CrowdManager doesn't exist in this scene.");
				}
			}

			yield return new WaitForSeconds(0.5f);
			SetupStartingDirection(staging);

			// Give SetStartDirection a chance to finish and allow PlayAnimationClip check for IK and start IK
			yield return new WaitForSeconds(0.5f);

			ResetAllTVs();

			// Start triggers are initialised only after the avatars have taken their starting
			// directions.
			SetupTriggers(staging);

			bool loadingUIhidden = false;
			// Hide completes asynchronously. Its callback sets the flag, so sound and the fade-in
			// wait until the loading UI is gone.
			SystemUIManager.Hide(() => loadingUIhidden = true);

			yield return new WaitUntil(() => loadingUIhidden == true);

			// Fade environment sound back in
			audioController.mixer.Fade(Mixer.Group.Environmental, initialEnvironmentalVolume, 0.5f);

			if (staging.playStagingSound)
			{
				audioController.PlayUI(UISounds.Transition);
			}

			if (staging.fadeIn)
			{
				// Fade from black
				yield return transitionFX.TransitionFXDown(1.5f);
			}

			// The extra second after the transition sound applies only when that sound was played.
			if (staging.playStagingSound)
			{
				yield return new WaitForSeconds(1.0f);
			}

			// Set last, so currentStaging still names the previous staging while this one loads.
			environmentManager.currentStaging = staging;
		}

		/// <summary>
		/// For each character, plays the first start direction whose subject matches its name,
		/// ignoring case. Directions come from the staging node or from its StartDirectionsScript,
		/// depending on startDirectionsChoice.
		/// </summary>
		private void SetupStartingDirection(Staging staging)
		{
			string[] characters = staging.Characters;

			for (int x = 0; x < characters.Length; x++)
			{
				Avatar avatar = AvatarManager.Instance.GetAvatar(characters[x]);
				// If the choice is Script and no script is set, the ?. yields null and the
				// seat-based branch below runs.
				AvatarDirection[] startDirections = staging.startDirectionsChoice == Staging.StartingDirectionChoice.Node
					? staging.startAvatarDirection
					: staging.StartDirectionsScript?.startAvatarDirection;
				
				if (startDirections != null)
				{
					foreach (AvatarDirection avatarDirection in startDirections)
					{
						if (string.Equals(avatarDirection.subject, characters[x], StringComparison.OrdinalIgnoreCase))
						{
							AvatarDirection.Play(avatar, avatarDirection, 0.0f, false);

							// A direction with no animation still leaves the avatar in its Wait
							// animation.
							if (string.IsNullOrEmpty(avatarDirection.animation))
							{
								avatar.Animate(AvatarAnimation.Wait);
							}

							break;
						}
					}
				}
				else // Kept to maintain backwards compatibility.
				{
					foreach (string seat in staging.seats)
					{
						avatar.SetBodyStance(Singleton<EnvironmentManager>.Instance.GetSeat(seat).standingSeat ?
								Stances.Stand_Neutral : Stances.Neutral);

						avatar.LookAt(Singleton<AvatarManager>.Instance.GetUserAvatar());
					}

					avatar.Animate(AvatarAnimation.Wait);
				}
			}

			// Only outside VR does a camera instruction set the opening shot. It comes from the
			// script's first instruction or from the staging's own, chosen the same way as the
			// directions.
			if (!AppSettings.Features.VR)
			{
				CameraInstruction instruction = staging.startDirectionsChoice == Staging.StartingDirectionChoice.Script
					? staging.StartDirectionsScript?.GetFirstCameraInstruction()
					: staging.startCameraInstruction;
				
				if (instruction != null)
				{ 
					CameraDirector.Instance.PlayCameraInstruction(instruction);
				}
			}
		}

		/// <summary>
		/// Start triggers come from the script when startDirectionsChoice is Script, otherwise from
		/// the staging. A null list initialises nothing.
		/// </summary>
		private void SetupTriggers(Staging staging)
		{
			Trigger[] startTriggers = staging.startDirectionsChoice == Staging.StartingDirectionChoice.Script
				? staging.StartDirectionsScript?.startTriggers
				: staging.startTriggers;

			if (startTriggers != null)
			{
				foreach (Trigger trigger in startTriggers)
				{
					TriggerManager.InitTrigger(trigger);
				}
			}
		}

		/// <summary>
		/// Avatars are remapped and made visible before seating. Seat i falls back to "Seat" + (i +
		/// 1) when the staging lists too few seats or an empty name; for example, the third
		/// character with only two seats listed goes to Seat3.
		/// </summary>
		private void SetupCastAvatars(Staging staging)
		{
			// Remap any missing avatars
			AvatarManager.Instance.RemapAvatars(staging);
			AvatarManager.Instance.SetVisibleCast(staging.Characters);

			EnvironmentManager envManager = EnvironmentManager.Instance;
			string[] characters = staging.Characters;

			// Place avatars into seats
			for (int i = 0; i < characters.Length; i++)
			{
				Avatar avatar = AvatarManager.Instance.GetAvatar(characters[i]);
				string seatName = staging.seats.Length > i && !string.IsNullOrEmpty(staging.seats[i]) ? staging.seats[i] : "Seat" + (i + 1);
				string areaId = staging.environmentInfo?.areaID ?? string.Empty;
				AvatarSeat avatarSeat = envManager.GetSeat(seatName, areaId);

				// A missing seat logs an error and returns, so later characters in the list are
				// not placed.
				if (avatarSeat == null)
				{
					Debug.LogError($"Missing seat in environment {seatName}");
					return;
				}

				avatar.SetBodyStance(avatarSeat.standingSeat ? Stances.Stand_Neutral : Stances.Neutral);
				avatar.PlaceInSeat(avatarSeat);
			}
		}

		/// <summary>
		/// With no saved avatar name, the existing user avatar is reused. Otherwise the "User"
		/// avatar is unloaded and the named one is loaded for the user seat.
		/// </summary>
		private void SetupUserAvatar(Staging staging)
		{
            PlayerRigManager playerHeightManager = Singleton<PlayerRigManager>.Instance;
	        string areaId = staging.environmentInfo?.areaID ?? string.Empty;
			AvatarSeat userSeat = EnvironmentManager.Instance.GetSeat(staging.userSeat, areaId);

			Avatar userAvatar = null;
            
			if (string.IsNullOrEmpty(Singleton<UserProfileManager>.Instance.userProfile.GetUserAvatarName()))
			{
				userAvatar = AvatarManager.Instance.GetUserAvatar();
			}
			else
			{
                Singleton<AvatarManager>.Instance.UnloadAvatar("User");
                userAvatar = Singleton<AvatarManager>.Instance.LoadAndSetupUserAvatar(Singleton<UserProfileManager>.Instance.userProfile.GetUserAvatarName(), staging.userSeat);
			}

			AvatarBank.AvatarInfo userAvatarInfo = AvatarManager.Instance.avatarBank.GetAvatarInfoByID(Singleton<UserProfileManager>.Instance.userProfile.GetUserAvatarName());
			
			// The ?. makes this false when the bank has no entry, so only an entry with canBeUser
			// explicitly false drops the avatar.
			if (userAvatarInfo?.canBeUser == false)
			{
				Singleton<AvatarManager>.Instance.UnloadAvatar("User");
				// Fall back to display hands in VR if user avatar is not supported
				userAvatar = null;
			}

			// If user seat is missing from environment things will break
			if (!userSeat)
			{
				Debug.LogError("No user seat defined in this environment");
				return;
			}

			// Seats and poses the avatar, moves the rig into its point of view, then drives the
			// avatar from the rig and hides the default hands.
			if (userAvatar) // User has an embodiable avatar
			{
				userAvatar.PlaceInSeat(userSeat);
				userAvatar.SetBodyStance(userSeat.standingSeat ? Stances.Stand_Neutral : Stances.Neutral);
				playerHeightManager.ActiveRig.SwitchToAvatarsPoV(userAvatar, PlayerRig.PoVMode.Embodied);
				userAvatar.StartPuppeting(playerHeightManager.ActiveRig);
				playerHeightManager.ShowDefaultHands(false);
				
				// Allows user body parts to seek targeting on their own once placed in environment.
				userAvatar.SetEmbodied(true);
			}
			else // User has no embodiable avatar
			{
				// Without an avatar, the rig is moved straight to the seat, raised by the seat
				// height plus PlayerRig.StandardHeightAboveSeat and turned to the seat's rotation.
				playerHeightManager.ActiveRig.Transport(
					userSeat.transform.position + (Vector3.up * (userSeat.seatHeight + PlayerRig.StandardHeightAboveSeat)), 
					userSeat.transform.rotation, 
					Mibeza.VR.ReferencePoint.Ground, 
					true,
					true);
				
				playerHeightManager.ShowDefaultHands(true);
			}
		}

		private void ResetAllTVs()
		{
			// Reset all TV displays
			StepSequencer seq = Singleton<StepSequencer>.Instance;

			// Displays are reset only while inside content. The reset rescans ScriptTarget and
			// resets every target that has a WorldSpaceDisplayScreen.
			if (!seq.InsideContent())
			{
				return;
			}

			ScriptTarget.Rescan();
			var targets = ScriptTarget.targets.ToList();

			foreach (var target in targets)
			{
				var display = target.GetComponent<WorldSpaceDisplayScreen>();
				if (display)
				{
					display.ResetDisplay();
				}
			}
		}

		protected override IEnumerator TimelineCR()
		{
			AppSettings.HardPauseAllowed = false;

			if (transitionFXScript is ITransitionFX)
			{
				transitionFX = (ITransitionFX)transitionFXScript;
			}
			else
			{
				transitionFX = gameObject.AddComponent<FadeOutTransitionFX>();
			}

			yield return SetStaging(staging);

			yield return new WaitForSeconds(delayBeforeContinuing);
		}
	}
}
