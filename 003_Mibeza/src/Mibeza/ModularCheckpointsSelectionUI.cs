/*
 * Binds the buttons of a checkpoint menu and shows one button group inside content and another in
 * the lobby. Awake finds the scene's CheckpointSelectionUI and reads the content state and the
 * voice input flag before calling InitButtons, which relies on those values. Special buttons are
 * bound to the special checkpoint only when the user may access it; otherwise they are disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Mibeza.Utility;

namespace Mibeza
{
    public class ModularCheckpointsSelectionUI : MonoBehaviour
	{
		[SerializeField]
		private Button playAllButton, continueButton, finishButton;
		[SerializeField]
		private List<Button> specialButtons;
		[SerializeField]
		private Transform insideModuleButtons, insideLobbyButtons;
		CheckpointSelectionUI checkpointSelectionUI;
		bool insideModule;
		bool isVoiceAlternateInputEnabled;
		
		void Awake()
		{
			checkpointSelectionUI = FindObjectOfType<CheckpointSelectionUI>();
			insideModule = StepSequencer.Instance.InsideContent();
			insideLobbyButtons.gameObject.SetActive(!insideModule);
			insideModuleButtons.gameObject.SetActive(insideModule);
			isVoiceAlternateInputEnabled = ConfigManager.GetBool("voiceAlternativeInput");

			InitButtons();
		}

		public void InitButtons()
		{
			foreach(Button specialButton in specialButtons)
			{
				if(Singleton<UserProfileManager>.Instance.IsCheckpointAvailableToUser(checkpointSelectionUI.CurrentScenario.ID, checkpointSelectionUI.specialCheckpointID))
				{
					checkpointSelectionUI.AssignCheckpointButton(specialButton, checkpointSelectionUI.specialCheckpointID);
				}
				else
				{
					specialButton.interactable = false;
				}
			}

			if(insideModule)
			{
				// While voice alternative input is on, the continue and play-all buttons are
				// non-interactive.
				continueButton.interactable = !isVoiceAlternateInputEnabled;

				continueButton.onClick.AddListener( () =>
				{
					var ui = FindObjectOfType<ApplicationUI>();
					// Continue first closes any open application panel; only when none is open
					// does it hide the popup, then clear the soft pause and exit the current step.
					if (ui.CheckIfAnyPanelIsOpen())
						ui.CloseCurrentlyOpenPanel();
					else
					{
						checkpointSelectionUI.GetComponentInParent<UIPanelPopup>().Hide(() =>
						{
							MenuActions.SetSoftPauseState(false);
                    			StepSequencer.Instance.CurrentStep.OnExit();
                		});
                	}
				});
				
				checkpointSelectionUI.AssignCheckpointButton(finishButton, checkpointSelectionUI.finishCheckpointID);
			}
			else
			{
				playAllButton.interactable = !isVoiceAlternateInputEnabled;
				
				playAllButton.onClick.AddListener ( () => 
				{
					// Play-all flags the selection sequence to play every checkpoint; the same
					// button is also bound to the first checkpoint below.
					FindObjectOfType<ContentSelectionSequence>().playAllCheckpoints = true;
				});

				checkpointSelectionUI.AssignCheckpointButton(playAllButton, checkpointSelectionUI.firstCheckpointID);
			}
		}
    }
}
