/*
 * Lists module units as one card per page and passes the clicked unit to the OnSelection listener.
 * Populate picks the source units: in kiosk mode only the unit named by the session/content config
 * key, otherwise the unlocked units of the given series or of all series. Onboarding units and
 * units that are not modules are dropped before the cards are built. Pagination then opens on the
 * first unfinished card.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mibeza.Content;
using Mibeza.Utility;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Mibeza
{
	public class ModuleSelectionUI : UIPanel, IReturnsSelection<DownloadableSelection>
	{
		[SerializeField]
		private TMP_Text titleText;
		[SerializeField]
		private GameObject moduleCardPrefab;
		[SerializeField]
		private GameObject modulePagePrefab;
		[SerializeField]
		private Transform moduleCardHolder;
		[SerializeField]
		private TMP_Text description;
		[SerializeField]
		private Pagination pagination;
		
		private List<LargeUnitItem> moduleItems = new List<LargeUnitItem>();
		private int focusIndex = 0;
		private int lastSelectedIndex = -1;
		private bool foundFocusIndex = false;

		private UIWindow uiWindow;
		
		
		private Action<DownloadableSelection> onSelectionMade;
		private Action onCancelSelection;

		public void OnSelection(Action<DownloadableSelection> listener) => onSelectionMade = listener;
		public void OnCancel(Action listener) => onCancelSelection = listener;

		public int CurrentPageNumber
		{
			get => pagination.CurrentPage;
			set => pagination.GotoItem(value);
		}

		public void Populate(string seriesID = null)
		{
			uiWindow = GetComponent<UIWindow>();
			List<UnitInfo> units = new List<UnitInfo>();

			if (AppSettings.KioskMode)
			{
				units.Add(Singleton<ScenarioManager>.Instance.Manifest.GetUnitInfoWithID(ConfigManager.Get("session/content"), false));
			}
			else
			{
				units = seriesID != null ? Singleton<ScenarioManager>.Instance.GetUnlockedUnitsInSeries(seriesID) : units = Singleton<ScenarioManager>.Instance.GetUnlockedUnits();
			}
			// From [onboarding module, module, exercise], only the middle unit is kept.
			var modules = units.Where(x => !x.isOnboardingUnit && x.type is UnitType.Module).ToList();

			// A null or empty series ID uses the default title key; otherwise the key is manifest/
			// followed by the ID and /title.
			titleText.text = string.IsNullOrEmpty(seriesID) ? Localisation.GetText("manifest/default/title") : Localisation.GetText("manifest/"+ seriesID +"/title");

			CreateUnitButtons(modules);
			pagination.Setup();

			// With no modules, pagination is set up but does not jump.
			if (moduleItems.Count > 0)
			{
				pagination.GotoItem(focusIndex);
			}
            if (ConfigManager.GetBool("keyboardNavigation"))
            {
				uiWindow.SetupUIElements();
            }
		}

		/// <summary>
		/// Adds a card for each module and sets focusIndex to the first module the profile has not
		/// completed; it stays 0 when every module is completed.
		/// </summary>
		private void CreateUnitButtons(IReadOnlyList<UnitInfo> modules)
		{
			var profileManager = Singleton<UserProfileManager>.Instance;
			if (!profileManager)
				Debug.LogError("No profile manager");

			foundFocusIndex = false;
			focusIndex = 0;
			var count = 0;

			//Check if there is content, and handle display accordingly
			if (modules.Count == 0)
			{
				description.text = Localisation.GetText("errors/noContent/text");
			}
			else
			{
				for (int i = 0; i < modules.Count; i++)
				{
					//Cache module info for action associated at the end of this loop.
					var currentModuleInfo = modules[i];

					var page = Instantiate(modulePagePrefab, moduleCardHolder);
					var moduleCardObj = Instantiate(moduleCardPrefab, page.transform);
					var moduleItem = moduleCardObj.GetComponent<LargeUnitItem>();

					// A fresh copy of i, so each click handler reports its own position.
					int index = i;

					moduleItems.Add(moduleItem);

					moduleItem.Populate(modules[i], () =>
					{
						lastSelectedIndex = index;

						var downloadableSelection = new DownloadableSelection(currentModuleInfo, moduleItem);
						onSelectionMade?.Invoke(downloadableSelection);
					});

					if (!foundFocusIndex && !profileManager.userProfile.ModuleProgression.HasCompleted(currentModuleInfo.ID) && !currentModuleInfo.isOnboardingUnit)
					{
						focusIndex = count;
						foundFocusIndex = true;
					}

					// Cards fade in from transparent over half a second.
					moduleCardObj.GetComponent<CanvasGroup>().DOFade(1, 0.5f).From(0);

					count++;
				}
			}
		}
	}
}
