/*
 * Fills a series entry with title, description and progress. Null strings keep the existing text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class SeriesItem : MonoBehaviour
{
	[SerializeField]
	private TMP_Text title;

	[SerializeField]
	private TMP_Text description;

	[SerializeField]
	private ProgressBarUI progressBarUI;

	public void SetUI(string title, string description, float percentage)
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
			// Unlike CourseItem, the bar stays visible even at 0%.
			progressBarUI.HideBar = false;
		}
	}
}
