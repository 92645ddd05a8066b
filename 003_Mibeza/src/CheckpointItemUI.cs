/*
 * Drives one checkpoint button in a course menu. PopulateFromNode fills the icon, title, number
 * and category badge from a CheckpointNode, and SetCheckpointState only stores a progress state.
 * OnEnable turns the stored state into the label, border, highlight animation and interactability.
 * Because the state is applied only on enable, SetCheckpointState and PopulateFromNode must both
 * run before the object is enabled for the result to show. UpdateState also reads checkpointNode.
 */
using Mibeza;
using Mibeza.Content;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class CheckpointItemUI : MonoBehaviour
{
	[SerializeField]
	private Image icon;

	[SerializeField]
	private TMP_Text titleText;

	[SerializeField]
	private Image categoryBackground;

	[SerializeField]
	private TMP_Text categoryTitleText;

	[SerializeField]
	private TMP_Text durationText;

	[SerializeField]
	private Image completedIcon;

	[SerializeField]
	private TMP_Text checkpointNumberText;

	[SerializeField]
	private TMP_Text stateText;

	[SerializeField]
	private Slider percentageSlider;

	[SerializeField]
	private Image border;

	[SerializeField]
	private Sprite unlockedBorderImage;

	[SerializeField]
	private Sprite lockedBorderImage;

	[SerializeField]
	private Animator animator;

	[SerializeField]
	private Image stateIcon;

	[SerializeField]
	private Sprite lockedIcon;

	[SerializeField]
	private Sprite completeIcon;

	[SerializeField]
	private Image continueBorderImage;

	/// <summary>
	/// Last state passed to SetCheckpointState. UpdateState reads it on enable.
	/// </summary>
	private Mibeza.Session.CheckpointProgressState _progressProgressState;

	private Button button;

	private string id;

	private const string HighlightAnimID = "Highlight";

	private const string VOICE_ALT_INPUT_LOCALISATION_SUFFIX = "voiceAltInput";

	/// <summary>
	/// Kept so UpdateState can check requiresVoiceInput. It is unset until PopulateFromNode runs.
	/// </summary>
	private CheckpointNode checkpointNode;

	public void PopulateFromNode(CheckpointNode checkpointData)
	{
		id = checkpointData.id;
		// The node's category string is used as a Resources path for the icon sprite.
		icon.sprite = Resources.Load<Sprite>(checkpointData.category);
		titleText.text = Localisation.GetText("courseMenu/" + checkpointData.id);
		checkpointNumberText.text = checkpointData.orderID.ToString();
		checkpointNode = checkpointData;
		// The category badge is optional. When its text field is assigned, an empty localisation
		// for the checkpoint's category key hides the whole background instead of showing an empty
		// badge.
		if ((bool)categoryTitleText)
		{
			string text = Localisation.GetText("courseMenu/" + checkpointData.id + "/category");
			if (string.IsNullOrEmpty(text))
			{
				categoryBackground.gameObject.SetActive(value: false);
			}
			else
			{
				categoryTitleText.text = text;
				categoryBackground.color = checkpointData.categoryMenuColor;
			}
		}
		// The button's speech key is the displayed orderID, so the checkpoint is selected by
		// speaking its number.
		GetComponent<Mibeza.Utility.BSButton>().UpdateSpeechKey(checkpointNumberText.text);
	}

	public void SetCheckpointState(Mibeza.Session.CheckpointProgressState progressProgressState)
	{
		_progressProgressState = progressProgressState;
	}

	private void UpdateState()
	{
		// Complete shows the completed tick and hides the duration; every other state shows the
		// duration.
		ShowCompletedIconAndHideDuration(_progressProgressState == Mibeza.Session.CheckpointProgressState.Complete);
		switch (_progressProgressState)
		{
		case Mibeza.Session.CheckpointProgressState.Complete:
			SetComplete();
			break;
		case Mibeza.Session.CheckpointProgressState.NotPassed:
			SetLocked();
			break;
		case Mibeza.Session.CheckpointProgressState.Passed:
			SetReadyToStart();
			break;
		case Mibeza.Session.CheckpointProgressState.Disabled:
			SetDisabled();
			break;
		case Mibeza.Session.CheckpointProgressState.Current:
			SetCurrent();
			break;
		default:
			Debug.LogError("Checkpoint State not found");
			break;
		}
		// This runs after the switch, so it overrides the state chosen there. With
		// voiceAlternativeInput on, a checkpoint needing voice input shows the "voiceAltInput"
		// label, an unlocked border, highlight, and an interactable button, even if it was locked
		// or disabled above.
		if (checkpointNode.requiresVoiceInput && ConfigManager.GetBool("voiceAlternativeInput", defaultValue: false))
		{
			SetReadyToStart("voiceAltInput");
		}
	}

	private void OnEnable()
	{
		// The button is cached here because every Set method writes button.interactable, so it
		// must be fetched before UpdateState.
		button = GetComponent<Button>();
		UpdateState();
	}

	private void SetComplete()
	{
		stateText.text = Localisation.GetText("checkpointButtons/replay");
		border.sprite = unlockedBorderImage;
		percentageSlider.value = 100f;
		button.interactable = true;
		animator?.SetBool("Highlight", value: false);
		// stateIcon is optional. When present, it is shown with the completed sprite.
		if ((bool)stateIcon)
		{
			stateIcon?.gameObject.SetActive(value: true);
			stateIcon.sprite = completeIcon;
		}
	}

	private void SetLocked(string localisationSuffix = "locked")
	{
		stateText.text = Localisation.GetText("checkpointButtons/" + localisationSuffix);
		border.sprite = lockedBorderImage;
		button.interactable = false;
		animator?.SetBool("Highlight", value: false);
		if ((bool)stateIcon)
		{
			stateIcon?.gameObject.SetActive(value: true);
			stateIcon.sprite = lockedIcon;
		}
	}

	private void SetDisabled()
	{
		stateText.text = Localisation.GetText("checkpointButtons/disabled");
		border.sprite = lockedBorderImage;
		button.interactable = false;
		animator?.SetBool("Highlight", value: false);
	}

	private void SetReadyToStart(string localisationSuffix = "start")
	{
		stateText.text = Localisation.GetText("checkpointButtons/" + localisationSuffix);
		border.sprite = unlockedBorderImage;
		button.interactable = true;
		animator?.SetBool("Highlight", value: true);
	}

	/// <summary>
	/// Matches SetReadyToStart except that it hides the state icon and shows the continue border.
	/// </summary>
	private void SetCurrent()
	{
		stateText.text = Localisation.GetText("checkpointButtons/start");
		border.sprite = unlockedBorderImage;
		button.interactable = true;
		animator?.SetBool("Highlight", value: true);
		stateIcon?.gameObject.SetActive(value: false);
		continueBorderImage?.gameObject.SetActive(value: true);
	}

	private void ShowCompletedIconAndHideDuration(bool checkpointComplete)
	{
		durationText?.gameObject.SetActive(!checkpointComplete);
		completedIcon?.gameObject.SetActive(checkpointComplete);
	}
}
