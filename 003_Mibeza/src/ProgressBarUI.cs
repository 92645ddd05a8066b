/*
 * Drives a fill bar and a status label from a percentage on a 0–100 scale. Both property setters
 * redraw immediately, and Start draws once for the initial values.
 */
using Mibeza;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProgressBarUI : MonoBehaviour
{
	[SerializeField]
	private Image fillBar;

	[SerializeField]
	private TextMeshProUGUI text;

	[SerializeField]
	private GameObject bar;

	private float percentage;

	/// <summary>
	/// Localisation keys for not started, in progress and completed, picked by the thresholds in
	/// UpdateUI.
	/// </summary>
	[SerializeField]
	private string[] labelTexts = new string[3] { "notStarted", "progress", "completed" };

	private bool hideBar;

	public bool HideBar
	{
		get
		{
			return hideBar;
		}
		set
		{
			hideBar = value;
			UpdateUI();
		}
	}

	public float Percentage
	{
		get
		{
			return percentage;
		}
		set
		{
			percentage = value;
			UpdateUI();
		}
	}

	private void UpdateUI()
	{
		// For example, 45 gives 0.45 and the second label, 0 or below gives the first, and 100 or
		// above gives the third.
		float num = Mathf.Clamp01(percentage / 100f);
		if (labelTexts != null && labelTexts.Length != 0)
		{
			if (num == 0f)
			{
				text.text = Localisation.GetText(labelTexts[0]);
			}
			else if (num < 1f)
			{
				text.text = Localisation.GetText(labelTexts[1]);
			}
			else
			{
				text.text = Localisation.GetText(labelTexts[2]);
			}
		}
		else
		{
			// A null or empty label list hides the text entirely.
			text.gameObject.SetActive(value: false);
		}
		fillBar.fillAmount = num;
		bar.SetActive(!hideBar);
	}

	private void Start()
	{
		UpdateUI();
	}
}
