/*
 * Lists simulator units from the full manifest as one card per page and passes the clicked unit to
 * the OnSelection listener. Populate builds the cards, sets up pagination and jumps to the first
 * card the profile has not completed. Navigation elements are gathered again only when keyboard
 * navigation is enabled in the config.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibeza.Content;
using Mibeza.Utility;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Mibeza
{
	public class SimulatorSelectionUI : UIPanel, IReturnsSelection<DownloadableSelection>
	{
		[SerializeField]
		private TMP_Text title;
		[SerializeField]
		private TMP_Text description;
		[SerializeField]
		private GameObject buttonPrefab;
		[SerializeField]
		private GameObject pagePrefab;
		[SerializeField]
		private Transform container;
		[SerializeField]
		private Pagination pagination;

		private List<LargeUnitItem> unitItems = new List<LargeUnitItem>();
		private int focusIndex = 0;

		private int lastSelectedIndex = -1;
		private bool foundFocusIndex = false;
		private UIWindow uiWindow;

		private Action<DownloadableSelection> onSelectionMade;
		private Action onCancelSelection;

		private const string ILOC_SIMULATORS = "dialog/content/simulators";

		public void OnSelection(Action<DownloadableSelection> listener) => onSelectionMade = listener;
		public void OnCancel(Action listener) => onCancelSelection = listener;

		public int CurrentPageNumber
		{
			get => pagination.CurrentPage;
			set => pagination.GotoItem(value);
		}

		public void Populate()
		{
			uiWindow = GetComponent<UIWindow>();
			title.text = Localisation.GetText( "dialog/content/simulators/title" );
			var simulatorInfos = ScenarioManifest.GetUnitInfosByType( Singleton<ScenarioManager>.Instance.Manifest.units.ToList(), UnitType.Simulator, true );
			CreateUnitButtons( simulatorInfos );
			pagination.Setup();
			// Jumps only when at least one card exists; with an empty list, the no-content text is
			// shown instead.
			if (unitItems.Count > 0)
			{
				pagination.GotoItem(focusIndex);
			}
            if (ConfigManager.GetBool("keyboardNavigation"))
            {
				uiWindow.SetupUIElements();
            }
		}

		/// <summary>
		/// Sets focusIndex to the first card position whose unit is neither completed nor
		/// onboarding; if there is none, it stays 0.
		/// </summary>
		private void CreateUnitButtons(IReadOnlyList<UnitInfo> exercises)
		{
			var profileManager = Singleton<UserProfileManager>.Instance;
			if (!profileManager)
				Debug.LogError("No profile manager");

			foundFocusIndex = false;
			focusIndex = 0;
			var count = 0;
			
			// With no units, only the description changes and no page objects are made.
			if (exercises.Count == 0)
			{
				description.text = Localisation.GetText( "errors/noContent/text" );
			}
			else
			{
				for (int i = 0; i < exercises.Count; i++)
				{
					var currentModuleInfo = exercises[i];
					var page = Instantiate(pagePrefab, container);
					var buttonObj = Instantiate(buttonPrefab, page.transform);
					var exerciseItem = buttonObj.GetComponent<LargeUnitItem>();

					// A fresh copy of i, so each click handler keeps its own position.
					int index = i;

					unitItems.Add(exerciseItem);

					exerciseItem.Populate(exercises[i], () =>
					{
						lastSelectedIndex = index;
						
						var downloadableSelection = new DownloadableSelection(currentModuleInfo, exerciseItem);
						onSelectionMade?.Invoke(downloadableSelection);
					});

					if (!foundFocusIndex && !profileManager.userProfile.ModuleProgression.HasCompleted(currentModuleInfo.ID) && !currentModuleInfo.isOnboardingUnit)
					{
						focusIndex = count;
						foundFocusIndex = true;
					}

					// Each card fades in from transparent over half a second.
					buttonObj.GetComponent<CanvasGroup>().DOFade(1, 0.5f).From(0);

					count++;
				}
			}
		}
	}
}
