/*
 * Shows a dialog offering another way to answer an observation round, then feeds the choice back
 * into the ObservationSequence. ShowTimeBasedAlternativePopupCR stores its arguments in fields
 * that the label, description and button helpers read afterward. It hides the observation popup
 * and captions, then fills and shows the dialog and waits for a selection. Once a selection is
 * made it restores the popup and maps option 1 or 2 to a sequence button press.
 */
using System.Collections;
using Mibeza.UI;
using UnityEngine;
using Mibeza.Utility;

namespace Mibeza
{
	public class TimeBasedAlternativeController : MonoBehaviour
	{
		[SerializeField] private DialogUI timeBasedAlternativeUI;
		[SerializeField] private ObservationSequence observationSequence;
		
		private const string TIME_BASED_ALTERNATIVE_LOCALISATION_PREFIX = "dialog/timeBasedAlternative";
		private const string TIME_BASED_ALTERNATIVE_DESCRIPTION = "/description";
		private const string TIME_BASED_ALTERNATIVE_NO_CATEGORY_BUTTON = "/timeBasedAlternative/noCategoryButton";
		private const string TIME_BASED_ALTERNATIVE_TITLE = "/title";
		private const string TIME_BASED_ALTERNATIVE_SKIP_BUTTON = "/skipButton";
		
		private ObservationData observationData;
		private ObservationRound currentObservationRound;
		private PopupUI observationUI;
		private CaptionsTarget captionScreen;
		private bool userAlive;
		private int currentRoundLives;
		
		public IEnumerator ShowTimeBasedAlternativePopupCR(ObservationData ObservationData, ObservationRound CurrentObservationRound, PopupUI ObservationUI, CaptionsTarget CaptionScreen, bool UserAlive, int CurrentRoundLives)
		{
			// These are kept in fields so the helpers below can read them; each call overwrites
			// the previous values.
			this.observationData = ObservationData;
			this.currentObservationRound = CurrentObservationRound;
			this.observationUI = ObservationUI;
			this.captionScreen = CaptionScreen;
			this.userAlive = UserAlive;
			this.currentRoundLives = CurrentRoundLives;
			
			// Don't show if class says to never show and lives are gone
			if (currentObservationRound.roundLives != 0 && currentRoundLives <= 0)
				yield break;
			
			// Hide return UI and captions 
			if (observationUI != null) observationUI.Hide();
			// Captions are hidden only when they are enabled in AppSettings.
			if (AppSettings.CaptionsEnabled && captionScreen != null) captionScreen.HideCaptions();
			
			// Populate
			PopulateTimeBasedAlternativePopup();
			
			// Show
			observationSequence.timeBasedAlternativeControlsOnly = true;
			// The controls-only flag on the sequence stays true from just before ShowCR until
			// HideCR has finished.
			yield return timeBasedAlternativeUI.ShowCR();
			
			// Wait for selection being made
			yield return new WaitUntil(() => timeBasedAlternativeUI.SelectionMade);
			
			// Hide
			yield return timeBasedAlternativeUI.HideCR();
			observationSequence.timeBasedAlternativeControlsOnly = false;
			
			// Return back to normal flow
			if (observationUI != null) yield return observationUI.ShowCR();
			
			// If we choose option 1 or 2 then press the regular buttons
			OnButton1Clicked();
			// Both handlers run, but each returns unless SelectedOption is its own number. So at
			// most one press happens, and none for any other value or when userAlive is false.
			OnButton2Clicked();
		}

		private void OnButton2Clicked()
		{
			// Option 2 presses Negative for categorised rounds, Neutral when only a neutral button
			// is shown, and Negative otherwise.
			if (timeBasedAlternativeUI.SelectedOption == 2)
			{
				if (!userAlive) return;
				if (currentObservationRound.categorised)
					observationSequence.Press_NegativeButton(true);
				else if (currentObservationRound.showNeutralButton)
					observationSequence.Press_NeutralButton(true);
				else
					observationSequence.Press_NegativeButton(true);
			}
		}

		private void OnButton1Clicked()
		{
				if (timeBasedAlternativeUI.SelectedOption == 1)
				{
					if (!userAlive) return;
					// Option 1 presses Positive for categorised rounds, Neutral when only a
					// neutral button is shown, and Negative otherwise.
					if (currentObservationRound.categorised)
						observationSequence.Press_PositiveButton(true);
					else if (currentObservationRound.showNeutralButton)
						observationSequence.Press_NeutralButton(true);
					else
						observationSequence.Press_NegativeButton(true);
				}
		}

		private void PopulateTimeBasedAlternativePopup()
		{
			// Set the correct button text based on relevant settings
			(string label1Text, string label2Text) = GetButtonsLabels();
			
			// Set the correct description text
			string description = GetDescription();
			
			// Populate
			timeBasedAlternativeUI.Populate(Localisation.GetRawText(TIME_BASED_ALTERNATIVE_LOCALISATION_PREFIX + TIME_BASED_ALTERNATIVE_TITLE), description, label1Text, label2Text, Localisation.GetRawText(TIME_BASED_ALTERNATIVE_LOCALISATION_PREFIX + TIME_BASED_ALTERNATIVE_SKIP_BUTTON));
		}

		private (string, string) GetButtonsLabels()
		{
			string label1 = "";
			string label2 = "";
			
			// Categorised rounds take both labels from the observation's left and right category
			// keys. The other cases set only label1 and leave label2 empty.
			if (currentObservationRound.categorised)
			{
				// Use the category buttons
				label1 = Localisation.GetText(observationData.ID + "/observationUI/leftCategory");
				label2 = Localisation.GetText(observationData.ID + "/observationUI/rightCategory");
			}
			else if (currentObservationRound.showNeutralButton && !currentObservationRound.categorised)
			{
				// Show the neutral button
				label1 = Localisation.GetText(observationData.ID + "/observationUI/singleCategory");
			}
			else if (!currentObservationRound.showNeutralButton && !currentObservationRound.categorised || currentObservationRound.roundLives == 0)
			{
				// Don't show any buttons to categorise
				label1 = Localisation.GetRawText(observationData.ID + TIME_BASED_ALTERNATIVE_NO_CATEGORY_BUTTON) ?? "";
			}

			// Because && binds tighter than ||, the third branch is reached only when both flags
			// are false, and then it always matches. A roundLives of 0 on its own never changes
			// the labels.
			return (label1, label2);
		}

		private string GetDescription()
		{
			// If the round doesn't show any buttons then we don't need to show the lives remaining
			if (!currentObservationRound.showNeutralButton && !currentObservationRound.categorised || currentObservationRound.roundLives == 0)
				return "";
			
			// Appends the remaining lives after a space, so with currentRoundLives 2 the text ends
			// in " 2". The check above returns an empty string when no category buttons are shown
			// or roundLives is 0.
			return $"{Localisation.GetRawText(TIME_BASED_ALTERNATIVE_LOCALISATION_PREFIX + TIME_BASED_ALTERNATIVE_DESCRIPTION)} {currentRoundLives}";
		}
	}
}
