/*
 * Maps a Status to a localised label and a sprite through an inspector list of StatusSetup
 * entries. Callers pass the status chosen by their own rules.
 */
using System.Collections.Generic;
using Mibeza;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class StatusUI : MonoBehaviour
{
	public enum Status
	{
		Unknown,
		Download,
		Locked,
		Play,
		Complete,
		UpdateRequired,
		NullOrEmpty
	}

	[System.Serializable]
	public class StatusSetup
	{
		public Status status;

		public string labelID;

		public Sprite sprite;
	}

	[SerializeField]
	private TextMeshProUGUI text;

	[SerializeField]
	private Image image;

	private float percentage;

	[SerializeField]
	private List<StatusSetup> statusSetupList = new List<StatusSetup>();

	private bool hideBar;

	/// <summary>
	/// A status with no entry hides the whole object, a blank labelID hides the text, and a null
	/// sprite hides the image. This method never re-activates anything it hid, so callers such as
	/// HandleDownloadUI re-enable the object themselves.
	/// </summary>
	public void UpdateUI(Status status)
	{
		StatusSetup statusSetup = GetStatusSetup(status);
		if (statusSetup != null)
		{
			if (!string.IsNullOrWhiteSpace(statusSetup.labelID))
			{
				text.text = Localisation.GetText(statusSetup.labelID);
			}
			else
			{
				text.gameObject.SetActive(value: false);
			}
			if (!(statusSetup.sprite == null))
			{
				image.sprite = statusSetup.sprite;
				image.preserveAspect = true;
			}
			else
			{
				image.gameObject.SetActive(value: false);
			}
		}
		else
		{
			base.gameObject.SetActive(value: false);
		}
	}

	private StatusSetup GetStatusSetup(Status status)
	{
		// List.Find returns the first entry with that status, or null when none matches.
		return statusSetupList.Find((StatusSetup p) => p.status == status);
	}
}
