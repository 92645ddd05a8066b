/*
 * Builds a paged menu of checkpoint cards for one scenario and hands the clicked checkpoint to the
 * selection listener. Populate first runs SetupCheckpointMenu, which picks the layout matching the
 * scenario's menu type and sets the prefab, parent template, page holder and pagination that
 * CreateCheckpointCards then fills. Each card's displayed state starts from session progress. It
 * is then changed in turn by the unlock flag, user availability, the first-card rule, locked
 * settings and the current-checkpoint highlight. Clicks go through OnCheckpointSelected, which may
 * show a voice input warning popup first. Close and back button states take effect only at the
 * next Populate.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mibeza.Content;
using Mibeza.Utility;
using Sirenix.Utilities;

namespace Mibeza
{
	public class CheckpointSelectionUI : UIPanel, IReturnsSelection<CheckpointNode>
	{
		[SerializeField] private TMP_Text titleText;

		[Tooltip("A debug only field to show the version of the DLC")]
		[SerializeField] private TMP_Text scenarioVersionText;
		[SerializeField] private GameObject closeButton;
		[SerializeField] private GameObject backButton;
		[SerializeField] private UIWindow windowUI;
		public List<CheckpointMenuTypeClass> checkpointMenuTypes = new List<CheckpointMenuTypeClass>();

		/// <summary>
		/// Populate reads this, and Reset puts it back to true after each selection or cancel, so a
		/// hidden close button lasts for one opening only; Reset leaves backButtonState unchanged.
		/// </summary>
		private bool closeButtonState = true;
		private bool backButtonState = false;

		/// <summary>
		/// This and the card fields below are copied from the chosen layout by SetupCheckpointMenu
		/// and stay null until the first Populate.
		/// </summary>
		private Pagination pagination;

		private GameObject checkpointCardPrefab;
		private Transform checkpointCardParent;
		private Transform checkpointsPageHolder;
		private Vector3 checkpointsPageHolderInitial;
		private Scenario currentScenario;
		private CheckpointMenuTypeClass currentMenuInfo;

		// For reaching specific checkpoints from other parts of the app
		[HideInInspector] public string specialCheckpointID;
		[HideInInspector] public string finishCheckpointID;
		[HideInInspector] public string firstCheckpointID;

		[Serializable]
		public class CheckpointMenuTypeClass
		{
			public Scenario.CheckpointMenuType menuType;
			public GameObject checkpointCardPrefab;
			public Transform checkpointCardParent;
			public Transform checkpointsPageHolder;
			public Pagination pagination;
			public List<Transform> optionalObjects;
			public int parentsPerPage = 1;
			public int cardsPerParent = 1;
			public int rowsCount = 1;
		}

		private int cardsPerParent = 2;

		// Events
		private Session sessionForModule;
		private Action<CheckpointNode> onSelection;
		private Action onCancel;

		private List<CheckpointNode> orderedCheckpointNodes = new List<CheckpointNode>();

		private int numCheckpoints = -1;
		/// <summary>
		/// This is the 1-based position of the first card whose computed state is Passed, or 0 when
		/// no card is Passed; Populate turns it into the page to open on.
		/// </summary>
		private int activeItemIndex = -1;

		public Scenario CurrentScenario => currentScenario;

		public int NumCheckpoints => numCheckpoints;

		/// <summary>
		/// Sets whether the close button should appear when opening this menu.
		/// </summary>
		/// <param name="state"></param>
		public void SetCloseButtonState(bool state)
		{
			closeButtonState = state;
		}

		public void SetBackButtonState(bool state)
		{
			backButtonState = state;
		}

		private void OnEnable()
		{
			checkpointsPageHolderInitial = checkpointsPageHolder.localPosition;
		}

		private void OnDisable()
		{
			checkpointsPageHolder.localPosition = checkpointsPageHolderInitial;
		}

		public void Populate(Scenario scenario)
		{
			closeButton.SetActive(closeButtonState);
			if (backButton != null)
			{
				backButton.SetActive(backButtonState);
			}
			if (scenarioVersionText)
			{
				scenarioVersionText.text = $"Version: {scenario.version}";
				scenarioVersionText.gameObject.SetActive(ConfigManager.GetBool("developerMode", false));
			}
			ScenarioManager manager = Singleton<ScenarioManager>.Instance;
			manager.LoadUnitLocalisations(scenario);
			sessionForModule = manager.GetSession(new LocalSessionID(scenario.ID, ContentTracker.selectedAssignmentID,ContentTracker.selectedUniquePathwayUnitID));

			// This must run before CreateCheckpointCards, which fills the page holder and parent
			// template chosen here.
			SetupCheckpointMenu(scenario);
			orderedCheckpointNodes = scenario.GetOrderedCheckpointNodes(false);
			// Sorting on the negated availability puts available checkpoints first, because false
			// orders before true. Ties go by orderID length and then by orderID text, so "9" comes
			// before "10", where plain text order would put "10" first.
			orderedCheckpointNodes = new List<CheckpointNode>(orderedCheckpointNodes.OrderBy(x => !Singleton<UserProfileManager>.Instance.IsCheckpointAvailableToUser(scenario.ID, x.id)).ThenBy(checkpointNode => checkpointNode.orderID.Length).ThenBy(x => x.orderID));
			titleText.text = Localisation.GetText($"manifest/{scenario.ID}/name");
			// This is assigned before card creation because ShouldUnlockAllCheckpoints and the
			// finish and special button lookups read currentScenario.
			currentScenario = scenario;
			
			CreateCheckpointCards(scenario);
			pagination.Setup();
			if (currentMenuInfo.pagination.PageTurning)
			{
				// With 2 cards per parent, card 5 sits in parent (5 - 1) / 2 = 2, counting from 0.
				// With no Passed card the index is 0, and (0 - 1) / 2 truncates to 0.
				pagination.GotoItem((activeItemIndex - 1) / currentMenuInfo.cardsPerParent);
			}
			else
			{
				pagination.GotoItem(activeItemIndex - 2);
			}

			if (ConfigManager.GetBool("keyboardNavigation", false) && windowUI != null)
			{
				windowUI.SetupUIElements();
			}
		}

		bool ShouldUnlockAllCheckpoints
		{
			get
			{
				return ConfigManager.GetBool("unlockCheckpoints", false)
				       || currentScenario.unlockedCheckpoints;
			}
		}

		/// <summary>
		/// The state is built in three steps. It starts from session progress, or from NotPassed
		/// when there is no session. NotPassed is raised to Passed when all checkpoints are
		/// unlocked. Disabled is set for any checkpoint the user cannot access, and it wins over
		/// both earlier steps.
		/// </summary>
		Session.CheckpointProgressState CalcCheckpointCardState(string checkpointId, bool checkpointAvailableToUser)
		{
			Session.CheckpointProgressState progressState =
				sessionForModule?.GetCheckpointProgressState(checkpointId) ??
				Session.CheckpointProgressState.NotPassed;

			if (progressState == Session.CheckpointProgressState.NotPassed && ShouldUnlockAllCheckpoints)
			{
				progressState = Session.CheckpointProgressState.Passed;
			}

			if (!checkpointAvailableToUser)
			{
				progressState = Session.CheckpointProgressState.Disabled;
			}

			return progressState;
		}

		private void CreateCheckpointCards(Scenario scenario)
		{
			activeItemIndex = -1;
			Transform currentCheckpointParent =
				Instantiate(checkpointCardParent, checkpointsPageHolder);
			// Counts into the numCheckpoints field, so the NumCheckpoints property reflects the
			// cards shown.
			numCheckpoints = 0;
			// With this flag on, unavailable checkpoints get no card and are not counted; with it
			// off they appear as Disabled.
			bool hideLockedCheckpoints =
				ConfigManager.GetBool(ConfigManager.Keys.HideLockedCheckpoints);
			foreach (CheckpointNode checkpointNode in orderedCheckpointNodes)
			{
				if (!checkpointNode.appearsOnMenu) continue;
				bool available =
					Singleton<UserProfileManager>.Instance
						.IsCheckpointAvailableToUser(scenario.ID, checkpointNode.id);
				if (!hideLockedCheckpoints || available)
				{
					numCheckpoints++;
					// A new parent starts, inactive, once the current one holds cardsPerParent
					// cards. With 2 per parent, cards 1 and 2 share the first, active parent, and
					// card 3 opens the second.
					if (currentCheckpointParent.childCount == cardsPerParent)
					{
						currentCheckpointParent =
							Instantiate(checkpointCardParent, checkpointsPageHolder);
						currentCheckpointParent.gameObject.SetActive(false);
					}

					GameObject card = Instantiate(checkpointCardPrefab, currentCheckpointParent);
					CheckpointItemUI checkpointCardUI =
						card.GetComponent<CheckpointItemUI>();
					Button cardButton = card.GetComponent<Button>();
					
					checkpointCardUI.PopulateFromNode(checkpointNode);

					string checkpointID = checkpointNode.id;
					cardButton.onClick.AddListener(() => OnCheckpointSelected(checkpointID));

					// Set the initial session state of this card, by consulting the session's progress,
					// and by also checking whether ShouldUnlockAllCheckpoints is true
					Session.CheckpointProgressState progressState = CalcCheckpointCardState(checkpointNode.id, available);
					checkpointCardUI.SetCheckpointState(progressState);

					bool checkpointAlreadyPassed = progressState == Session.CheckpointProgressState.Complete || progressState == Session.CheckpointProgressState.Passed ||
					                               progressState == Session.CheckpointProgressState.Current;
					bool checkpointRequiresLanguageAndUsesVoice =
						checkpointNode.requiresVoiceInput &&
						ConfigManager.GetBool("voiceAlternativeInput", false);

					bool checkpointRequiresLanguageAndUsesVoiceAtThePresent =
						checkpointAlreadyPassed && checkpointRequiresLanguageAndUsesVoice;

					// numCheckpoints is 1 only for the first card shown. Only the display changes
					// here; progressState keeps its computed value for the activeItemIndex check
					// below.
					bool unlockFirstCheckpoint = (numCheckpoints == 1 && !checkpointRequiresLanguageAndUsesVoiceAtThePresent);
					if (unlockFirstCheckpoint && available)
					{
						// If the checkpoint is available to the user, and it's the first checkpoint, then unlock it.
						checkpointCardUI.SetCheckpointState(Session.CheckpointProgressState.Passed);
					}

					// This uses the computed state, so a first card forced to Passed only for
					// display does not set the start position.
					if (progressState == Session.CheckpointProgressState.Passed && activeItemIndex < 0)
					{
						activeItemIndex = numCheckpoints;
					}

					// Order matters here. The locked check can pull the card back to NotPassed,
					// and the highlight runs last so it can still mark the current checkpoint.
					CheckForLockedCheckpoints(checkpointID, checkpointCardUI, scenario);
					HighlightCurrentCheckpoint(checkpointID, checkpointCardUI, scenario);
				}
			}

			if (activeItemIndex < 0)
			{
				activeItemIndex = 0;
			}

			// We hold on to these so we can force open the menu to launch different checkpoints using the normal checkpoint launch flow
			firstCheckpointID = orderedCheckpointNodes[0].id;
			finishCheckpointID = currentScenario.GetFinishButton()?.id;
			specialCheckpointID = currentScenario.GetSpecialStartButton()?.id;
		}

		/// <summary>
		/// Only the first locked setting naming this checkpoint is used. If any checkpoint in its
		/// unlockCheckpointWhenPassed list is not Complete, or there is no session, the card is
		/// shown as NotPassed. With an empty list, or with every listed checkpoint Complete, the
		/// card keeps its earlier state.
		/// </summary>
		private void CheckForLockedCheckpoints(string checkpointID, CheckpointItemUI checkpointItemUI, Scenario scenario)
		{
			if (scenario == null)
			{
				return;
			}
			if (scenario.lockedSettings == null)
			{
				return;
			}
			foreach (Scenario.LockedSettings setting in scenario.lockedSettings)
			{
				if (setting.lockedCheckpoint == checkpointID)
				{
					bool shouldUnlockCheckpoint = setting.unlockCheckpointWhenPassed.Any(checkpointsToUnlock => sessionForModule?.GetCheckpointProgressState(checkpointsToUnlock) != Session.CheckpointProgressState.Complete);

					if (shouldUnlockCheckpoint)
					{
						checkpointItemUI.SetCheckpointState(Session.CheckpointProgressState.NotPassed);
					}

					break;
				}
			}
		}

		/// <summary>
		/// The card is marked Current only when content is running, the scenario enables
		/// highlighting and the ID equals the current session's checkpoint. It must also not be a
		/// locked checkpoint whose own progress is NotPassed. Because &amp;&amp; binds tighter than
		/// ||, that last test applies only when lockedSettings is not null.
		/// </summary>
		private void HighlightCurrentCheckpoint(string checkpointID, CheckpointItemUI checkpointItemUI, Scenario scenario)
		{
			if (!Singleton<StepSequencer>.Instance.InsideContent()                                                               ||
			    !scenario.highlightCurrentCheckpoint                                                                             ||
			    checkpointID != Singleton<ScenarioManager>.Instance.currentSession.CurrentCheckpointID                           ||
			    scenario.lockedSettings != null && scenario.lockedSettings.Any(lockedCheckpoint => lockedCheckpoint.lockedCheckpoint == checkpointID &&
			                                                    sessionForModule?.GetCheckpointProgressState(checkpointID) == Session.CheckpointProgressState.NotPassed))
			{
				return;
			}
			checkpointItemUI.SetCheckpointState(Session.CheckpointProgressState.Current);
		}

		/// <summary>
		/// This lets an outside button start a checkpoint through the same flow, for example with
		/// firstCheckpointID. A blank ID returns false with no listener added. The ID is looked up
		/// in currentScenario only when the button is clicked.
		/// </summary>
		public bool AssignCheckpointButton(Button button, string checkpointID)
		{
			if (checkpointID.IsNullOrWhitespace())
			{
				return false;
			}

			button.onClick.AddListener(() => OnCheckpointSelected(checkpointID));

			return true;
		}

		/// <summary>
		/// Without the voice requirement, the listener is invoked and the loop keeps going, so
		/// every node with this ID is selected; the voice path stops at the first match. Reset runs
		/// straight away in both cases, before any popup is answered.
		/// </summary>
		private void OnCheckpointSelected(string id)
		{
			foreach (XNode.Node node in currentScenario.graph.nodes)
			{
				if (!(node is CheckpointNode checkpointNode))
				{
					continue;
				}

				if (checkpointNode.id != id)
				{
					continue;
				}

				// Checkpoints that need voice input ask for confirmation first when alternative
				// input is on. The selection then happens in the popup callback, which also
				// sets fromCheckpoint.
				if (checkpointNode.requiresVoiceInput && ConfigManager.GetBool("voiceAlternativeInput", false))
				{
					StartCoroutine(ShowVoiceAltInputWarningPopup_CR(checkpointNode));
					break;
				}
				else
				{
					onSelection?.Invoke(checkpointNode);
					Singleton<EnvironmentManager>.Instance.fromCheckpoint = true;
				}
			}

			Reset();
		}

		private IEnumerator ShowVoiceAltInputWarningPopup_CR(CheckpointNode checkpoint)
		{
			SystemUIManager.PopupOptions choices = new SystemUIManager.PopupOptions(
				Localisation.GetText("dialog/voiceAltInput/title"),
				Localisation.GetText("dialog/voiceAltInput/description"),
				Localisation.GetText("PLAY"),
				Localisation.GetText("CANCEL"));

			SystemUIManager systemUIManager = SystemUIManager.Instance;
			if (systemUIManager != null)
			{
				yield return systemUIManager.ShowCR(SystemUIManager.UIType.Error, choices, 0,
					popupButton =>
					{
						// Only button index 0 confirms; any other answer, or a missing
						// SystemUIManager, ends without a selection.
						if (popupButton == 0)
						{
							onSelection?.Invoke(checkpoint);
							Singleton<EnvironmentManager>.Instance.fromCheckpoint = true;
						}
					});
			}
		}
		
		public void Press_CrossButton()
		{
			// Cards are destroyed here because CreateCheckpointCards never clears the page holder
			// itself.
			checkpointsPageHolder.DestroyChildren();
			onCancel?.Invoke();
			Reset();
		}

		private void Reset()
		{
			closeButtonState = true;
		}

		public void RemoveCheckpointsFromMenu()
		{
			if (checkpointsPageHolder)
			{
				checkpointsPageHolder.DestroyChildren();
			}
		}

		/// <summary>
		/// Every layout's page holder, pagination and optional objects are hidden, and then only
		/// the first entry matching the scenario's menu type is shown. First throws
		/// InvalidOperationException when no entry matches, before any card field changes.
		/// </summary>
		private void SetupCheckpointMenu(Scenario scenario)
		{
			foreach (CheckpointMenuTypeClass menuType in checkpointMenuTypes)
			{
				menuType.checkpointsPageHolder.gameObject.SetActive(false);
				menuType.pagination.gameObject.SetActive(false);
				foreach (Transform objects in menuType.optionalObjects)
				{
					objects.gameObject.SetActive(false);
				}
			}
			
			currentMenuInfo = checkpointMenuTypes.First(menuType => menuType.menuType == scenario.checkpointMenuType);
			
			checkpointCardPrefab = currentMenuInfo.checkpointCardPrefab;
			checkpointCardParent = currentMenuInfo.checkpointCardParent;
			checkpointsPageHolder = currentMenuInfo.checkpointsPageHolder;
			foreach (Transform objects in currentMenuInfo.optionalObjects)
			{
				objects.gameObject.SetActive(true);
			}
			
			checkpointsPageHolder.gameObject.SetActive(true);
			currentMenuInfo.pagination.gameObject.SetActive(true);
			pagination = currentMenuInfo.pagination;
			pagination.PageHolder = checkpointsPageHolder;
			pagination.maxGroupSizePerPage = currentMenuInfo.parentsPerPage;
			pagination.numRows = currentMenuInfo.rowsCount;
			cardsPerParent = currentMenuInfo.cardsPerParent;
		}

		public void OnSelection(Action<CheckpointNode> listener) => onSelection = listener;

		public void OnCancel(Action listener) => onCancel = listener;
	}
}
