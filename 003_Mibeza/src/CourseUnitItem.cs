/*
 * Shows one unit inside a course, including its download progress. SetUnit stores the ids and
 * UnitInfo. GetStatus then resolves the course lazily, picks a StatusUI.Status, hides the
 * description for completed units, and sets the Focus animator flag on the course's first unplayed
 * unit. HandleDownloadUI, the Downloadable override, swaps the status widget for a percentage
 * gauge while the unit downloads and restores the status afterwards.
 */
using Mibeza;
using Mibeza.Content;
using Mibeza.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CourseUnitItem : Downloadable
{
	[SerializeField]
	private TMP_Text title;

	[SerializeField]
	private TMP_Text description;

	[SerializeField]
	private TMP_Text orderLabel;

	[SerializeField]
	private Image image;

	[SerializeField]
	private StatusUI statusUI;

	[SerializeField]
	private GaugeUI downloadGaugeUI;

	[SerializeField]
	private Animator animator;

	[SerializeField]
	private TMP_Text statusLabel;

	[HideInInspector]
	public StatusUI.Status currentStatus;

	private string courseID;

	private string assignmentID;

	private string unitID;

	private Course course;

	private UnitInfo unitInfo;

	private const string ANIMATION_FOCUS_STATE = "Focus";

	private void OnEnable()
	{
		// Both ids must be set by SetUnit first. After that, each re-enable refreshes focus
		// against current progress.
		if (courseID != null && assignmentID != null)
		{
			ChangeFocus();
		}
	}

	private void ChangeFocus()
	{
		// Only the first unit in course order that is not yet completed gets focus. When all are
		// complete, GetFirstUnplayedUnit returns null.
		bool value = GetFirstUnplayedUnit() == unitID;
		animator.SetBool("Focus", value);
	}

	private string GetFirstUnplayedUnit()
	{
		if (course == null)
		{
			// A non-empty courseID takes precedence over the assignment lookup. The result is
			// cached in course after the first call.
			course = (string.IsNullOrEmpty(courseID) ? UserSessionConfig.GetCourseByAssignmentID(assignmentID) : UserSessionConfig.GetCourseByID(courseID));
		}
		Unit[] array = course.units;
		foreach (Unit unit in array)
		{
			if (!Singleton<UserProfileManager>.Instance.userProfile.ModuleProgression.HasCompleted(unit.contentId, unit.id))
			{
				return unit.id;
			}
		}
		return null;
	}

	private StatusUI.Status GetStatus()
	{
		if (course == null)
		{
			course = (string.IsNullOrEmpty(courseID) ? UserSessionConfig.GetCourseByAssignmentID(assignmentID) : UserSessionConfig.GetCourseByID(courseID));
		}
		StatusUI.Status status;
		// Checks run in order: locked, then download (incomplete or update pending), then
		// completed, else Play. For example, a completed unit with an update available shows
		// Download.
		if (course.IsUnitLocked(unitID))
		{
			status = StatusUI.Status.Locked;
		}
		else if (unitInfo.DownloadPercentage < 1f || unitInfo.updateAvailable)
		{
			status = StatusUI.Status.Download;
		}
		else if (Singleton<UserProfileManager>.Instance.userProfile.ModuleProgression.HasCompleted(unitInfo.ID, unitID))
		{
			status = StatusUI.Status.Complete;
		}
		else
		{
			status = StatusUI.Status.Play;
		}
		// GetStatus also records currentStatus, toggles the description and refreshes focus. So
		// SetUnit, which calls it twice, repeats these side effects.
		currentStatus = status;
		description.gameObject.SetActive(status != StatusUI.Status.Complete);
		ChangeFocus();
		return status;
	}

	public void SetUnit(string title, string description, int order, UnitInfo unitInfo, string courseID, string assignmentID, string unitID)
	{
		downloadGaugeUI.gameObject.SetActive(value: false);
		this.unitInfo = unitInfo;
		this.courseID = courseID;
		this.assignmentID = assignmentID;
		this.unitID = unitID;
		if (title != null)
		{
			this.title.text = title;
		}
		if (description != null)
		{
			this.description.text = description;
		}
		UpdateStatus();
		if (orderLabel != null)
		{
			orderLabel.text = order.ToString();
		}
		if (GetStatus() == StatusUI.Status.Locked)
		{
			GetComponent<Button>().interactable = false;
		}
	}

	private void UpdateStatus()
	{
		if (statusUI != null)
		{
			statusUI.UpdateUI(GetStatus());
		}
	}

	public override void HandleDownloadUI()
	{
		if (unitInfo.isDownloading())
		{
			statusUI?.gameObject.SetActive(value: false);
			downloadGaugeUI?.gameObject.SetActive(value: true);
			// DownloadPercentage is a 0–1 fraction. For example, 0.375 gives 37, because the int
			// cast truncates, and the gauge reads "37%".
			downloadGaugeUI?.UpdateGauge((int)(unitInfo.DownloadPercentage * 100f), "%");
			EventSystem.current.SetSelectedGameObject(null);
		}
		else
		{
			downloadGaugeUI?.gameObject.SetActive(value: false);
			UpdateStatus();
			statusUI?.gameObject.SetActive(value: true);
		}
	}
}
