/*
 * Presents one unit as a large card with start and restart buttons. Populate copies the UnitInfo
 * into the card: localised name and description, duration, preview image, progress, captions icon,
 * partner logo and AI label. It then wires both buttons to the supplied click action, with the
 * restart path confirming in a popup first. GetStatus and IsUnitLocked decide the status badge and
 * whether start is enabled. HandleDownloadUI swaps the badge for a download gauge while the unit
 * downloads.
 */
using Mibeza;
using Mibeza.Content;
using Mibeza.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class LargeUnitItem : Downloadable
{
	[SerializeField]
	private TMP_Text titleText;

	[SerializeField]
	private TMP_Text descriptionText;

	[SerializeField]
	private TMP_Text durationText;

	[SerializeField]
	private Image image;

	[SerializeField]
	private Image partnerLogo;

	[SerializeField]
	private Image captionsAvailableIcon;

	[SerializeField]
	private ProgressBarUI progressBarUI;

	[SerializeField]
	private StatusUI statusUI;

	[SerializeField]
	private GaugeUI downloadGaugeUI;

	[SerializeField]
	private ModuleProgression moduleProgress;

	[SerializeField]
	private GameObject AILabel;

	[SerializeField]
	private Button startButton;

	[SerializeField]
	private Button restartButton;

	[SerializeField]
	private UnitInfo unitInfo;

	private StatusUI.Status GetStatus()
	{
		ModuleProgression moduleProgression = Singleton<UserProfileManager>.Instance.userProfile.ModuleProgression;
		// Checks run in order: locked, update pending, download incomplete, the global
		// unlockCheckpoints setting, then progression. So an unfinished download shows Download
		// even when unlockCheckpoints is true.
		if (IsUnitLocked(unitInfo))
		{
			return StatusUI.Status.Locked;
		}
		if (unitInfo.updateAvailable)
		{
			return StatusUI.Status.Download;
		}
		if (unitInfo.DownloadPercentage < 1f && !unitInfo.updateAvailable)
		{
			return StatusUI.Status.Download;
		}
		if (ConfigManager.GetBool("unlockCheckpoints", defaultValue: false))
		{
			return StatusUI.Status.Play;
		}
		// Both not-started and started-but-unfinished units give Play. Only completed units reach
		// Complete.
		if (!moduleProgression.HasStarted(unitInfo.ID))
		{
			return StatusUI.Status.Play;
		}
		if (moduleProgression.HasCompleted(unitInfo.ID))
		{
			return StatusUI.Status.Complete;
		}
		return StatusUI.Status.Play;
	}

	private bool IsUnitLocked(UnitInfo unitInfo)
	{
		// Exercises and onboarding units are never locked. Only other units ask
		// UserProfileManager.
		if (unitInfo.type == UnitType.Exercise)
		{
			return false;
		}
		if (!unitInfo.isOnboardingUnit)
		{
			return Singleton<UserProfileManager>.Instance.IsUnitLocked(unitInfo.ID);
		}
		return false;
	}

	public void Populate(UnitInfo _unitInfo, UnityAction onClick)
	{
		downloadGaugeUI.gameObject.SetActive(value: false);
		if (_unitInfo == null)
		{
			Debug.LogError("_unitInfo is null");
			return;
		}
		unitInfo = _unitInfo;
		// Restart is offered only when the unit allows it and has been completed.
		restartButton.gameObject.SetActive(_unitInfo.canRestartUnit && Singleton<UserProfileManager>.Instance.userProfile.ModuleProgression.HasCompleted(unitInfo.ID));
		UpdateStatus();
		startButton.interactable = !IsUnitLocked(unitInfo);
		titleText.text = Localisation.GetText("manifest/" + unitInfo.ID + "/name");
		descriptionText.text = Localisation.GetText("manifest/" + unitInfo.ID + "/description");
		durationText.text = $"{unitInfo.duration} {Localisation.GetText("MINUTES")}";
		image.sprite = unitInfo.previewImage;
		// ProgressBarUI divides this value by 100, so progression is read on a 0–100 scale.
		progressBarUI.Percentage = (float)Singleton<UserProfileManager>.Instance?.userProfile.ModuleProgression.Get(unitInfo.ID);
		captionsAvailableIcon.gameObject.SetActive(unitInfo.captionsAvailable);
		if ((bool)partnerLogo)
		{
			partnerLogo.sprite = ((_unitInfo != null) ? _unitInfo.partnerLogo : null);
			// The sprite converts to bool through Unity's object check, so a unit without a logo
			// hides the image.
			partnerLogo.gameObject.SetActive(partnerLogo.sprite);
		}
		if ((bool)AILabel)
		{
			AILabel.SetActive(unitInfo.llmUsage != LLMUsage.None);
			// The label is hidden for None. Required shows the required text, and any other usage
			// shows the optional text.
			AILabel.GetComponentInChildren<TextMeshProUGUI>(includeInactive: true).text = Localisation.GetText((unitInfo.llmUsage == LLMUsage.Required) ? "llm/required" : "llm/optional");
		}
		restartButton.onClick.AddListener(delegate
		{
			SystemUIManager.Show(SystemUIManager.UIType.FitText, new SystemUIManager.PopupOptions(Localisation.GetText("dialog/restartSimulation/header"), Localisation.GetText("dialog/restartSimulation/text"), Localisation.GetText("BACK"), Localisation.GetText("dialog/restartSimulation/button"), ""), 0f, delegate(int x)
			{
				// Only a popup result of 1 sets ContentTracker.restartUnit and then runs the same
				// onClick as the start button. Any other result does nothing further.
				if (x == 1)
				{
					ContentTracker.restartUnit = true;
					onClick();
				}
			});
		});
		startButton.onClick.AddListener(onClick);
		// Registers the "Select" speech key on the start button.
		UIInput.UpdateSpeechKey(startButton, "Select");
	}

	private void UpdateStatus()
	{
		statusUI?.UpdateUI(GetStatus());
	}

	public override void HandleDownloadUI()
	{
		if (unitInfo.isDownloading())
		{
			statusUI?.gameObject.SetActive(value: false);
			downloadGaugeUI?.gameObject.SetActive(value: true);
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
