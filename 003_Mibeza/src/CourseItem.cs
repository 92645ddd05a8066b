/*
 * Fills a course list entry with title, description, progress and status. Null strings keep the
 * existing text, and unassigned progress or status widgets are skipped.
 */
using Mibeza.Content;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CourseItem : MonoBehaviour
{
	[SerializeField]
	private TMP_Text title;

	[SerializeField]
	private TMP_Text description;

	[SerializeField]
	private ProgressBarUI progressBarUI;

	[SerializeField]
	private StatusUI statusUI;

	public void SetUI(string title, string description, float percentage, StatusUI.Status status)
	{
		if (title != null)
		{
			this.title.text = title;
		}
		if (description != null)
		{
			this.description.text = description;
		}
		if (progressBarUI != null)
		{
			progressBarUI.Percentage = percentage;
			// Exactly 0 hides the bar, so an unstarted course shows only the progress label.
			progressBarUI.HideBar = percentage == 0f;
		}
		if (statusUI != null)
		{
			statusUI.UpdateUI(status);
		}
		// Only Locked changes the button. Other statuses leave interactable as it was.
		if (status == StatusUI.Status.Locked)
		{
			GetComponent<Button>().interactable = false;
		}
	}
}
