/*
 * Ends a scenario. When learner data collection is allowed and demo mode is off, it completes the
 * reporting session and waits for its callback. It then shows a localised summary dialog if a
 * summary header exists, and fades the screen out. After the timeline, PostTimelineCR leaves the
 * current session before the base post-timeline step runs.
 */
using UnityEngine;
using System.Collections;
using TMPro;
using Mibeza.Utility;
using Mibeza.UI;
using Mibeza.Audio;

namespace Mibeza
{
	public class CompleteScenarioSequence : Sequence
	{
		public bool showfinalBrief = true;

		public string briefID;

		public DialogUI dialog;

		public override bool AllowUserSkip()
		{
			return false;
		}

		/// <summary>
		/// Fills the dialog's DoList, DontList, Title and Message children with localised text.
		/// Each child must exist and carry a TextMeshProUGUI.
		/// </summary>
		private void PopulateChecklist(DialogUI dialog)
		{
			Scenegraph.FindInChildren(dialog.transform, "DoList").gameObject.GetComponent<TextMeshProUGUI>().text = Localisation.GetText("summaryDoList", true);
			Scenegraph.FindInChildren(dialog.transform, "DontList").gameObject.GetComponent<TextMeshProUGUI>().text = Localisation.GetText("summaryDontList", true);
			Scenegraph.FindInChildren(dialog.transform, "Title").gameObject.GetComponent<TextMeshProUGUI>().text = Localisation.GetText("summaryHeader", true);
			Scenegraph.FindInChildren(dialog.transform, "Message").gameObject.GetComponent<TextMeshProUGUI>().text = Localisation.GetText("summaryMessage", true);
		}

		protected override IEnumerator TimelineCR()
		{
			// if we don't want to collect the data we want to make sure that this "stuff" is not allowed to happen
			if (AppSettings.LearnerDataCollectionAllowed && !AppSettings.DemoMode)
			{
				BSLogger.Log("End Session", BSLogger.LogClassification.Info);
				bool complete = false;

				// End the learner record and send its final version.
				ReportingManager.Handler.CompleteSession(
					ScenarioManager.Instance.CurrentScenario.ID,
					r => complete = true);

				yield return new WaitUntil(() => complete);
			}
			// An empty summary header means no summary text exists, so the dialog and its sound
			// are skipped.
			if (Localisation.GetText("summaryHeader", true) != "")
			{ 
				PopulateChecklist(dialog);

				AudioController.Instance.PlayUI("completeModule");
				
				yield return dialog.RunCR();
			}
			else
			{ 
				Debug.LogWarning("Couldn't find any text for the summary - Skipping");
			}
			yield return ScreenFade.Active.FadeOutCR(1.0f, true);
		}

		protected override IEnumerator PostTimelineCR()
		{
			ScenarioManager.Instance.LeaveCurrentSession(true);

			return base.PostTimelineCR();
		}
	}
}
