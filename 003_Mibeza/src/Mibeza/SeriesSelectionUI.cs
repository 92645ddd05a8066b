using System;
using System.Linq;
using Mibeza.Content;
using Mibeza.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Mibeza
{
	/// <summary>
	/// Shows one card for each series that has at least one unlocked, non-onboarding module.
	/// Selecting a card reports that series ID.
	/// </summary>
	public class SeriesSelectionUI : UIPanel, IReturnsSelection<string>
	{
		[SerializeField]
		private TMP_Text title;
		[SerializeField]
		private TMP_Text description;
		[SerializeField]
		private GameObject seriesCardPrefab;
		[SerializeField]
		private GameObject seriesPagePrefab;
		[SerializeField]
		private Transform container;
		[SerializeField]
		private Pagination pagination;
      	
      	/// <summary>
      	/// This is the number of series cards placed on each page object.
      	/// </summary>
      	private int cardsPerParent = 4;

		private ScenarioManager scenarioManager;
        private int currentPage = default;
		private UIWindow uiWindow;
		private Action<string> onSelection;
		private Action onCancel;

		private const string ILOC_SERIES = "dialog/content/series";

		public void OnSelection(Action<string> listener) => onSelection = listener;
		public void OnCancel(Action listener) => onCancel = listener;

		public int CurrentPageNumber
		{
			get => pagination.CurrentPage;
			set => pagination.GotoItem(value);
		}

		public void Populate()
		{
			uiWindow = GetComponent<UIWindow>();
			scenarioManager = Singleton<ScenarioManager>.Instance;
			title.text = Localisation.GetText( "dialog/content/series/title" );
			description.text = "";
			SpawnSeriesCards();
			pagination.Setup();
            if (ConfigManager.GetBool("keyboardNavigation"))
            {
				uiWindow.SetupUIElements();
            }
		}

		/// <summary>
		/// Progress values of all unlocked units are summed, onboarding ones included, but only
		/// non-onboarding units are counted. For example, progress values 1, 1 and 0 over 3 counted
		/// units give 0.67, which rounds up to 1.
		/// </summary>
		private int CalculateSeriesPercentage(string seriesID)
		{
			var unitsInSeries = scenarioManager.GetUnlockedUnitsInSeries(seriesID);
			var unitCount = 0;
			var completedUnitsInSeries = 0F;
			var profile = Mibeza.Utility.Singleton<UserProfileManager>.Instance.userProfile;

			foreach (var unit in unitsInSeries)
			{
				completedUnitsInSeries += profile.ModuleProgression.Get(unit.ID);

				if (!unit.isOnboardingUnit)
				{
					unitCount++;
				}
			}

			// This also avoids dividing by zero when a series has only onboarding units.
			if (unitCount == 0 || completedUnitsInSeries == 0)
			{
				return 0;
			}

			var percentage = completedUnitsInSeries / unitCount;
			return Mathf.CeilToInt(percentage);
		}

		private void SpawnSeriesCards()
		{
			var seriesIDs = scenarioManager.GetAllSeriesIDs();

			//Calculate required amount of "parent" game objects that contain the series buttons
			//We want a variable amount of cards per page (since we centre the cards for mixed orientation screens) thus we have separate holder objects
			//Allow for different number of cards per page, as not to crush the cards togehter making it hard to read.
			var requiredParentObjectCount = Mathf.CeilToInt((float)seriesIDs.Count / cardsPerParent);
			Transform parent = null;
			var seriesCounter = 0;
			for (int parent_i = 0; parent_i < requiredParentObjectCount; parent_i++)
			{
				//Instantiate parent object
				parent = Instantiate(seriesPagePrefab, container).transform;

				// Add series cards to parent object until cap is reached
				var cardCounter = 0;
				// The loop advances through series IDs and stops at the page cap or when the IDs
				// run out.
				for (var card_i = 0; cardCounter < cardsPerParent && seriesCounter < seriesIDs.Count; seriesCounter++)
				{
					//Only allow modules types
					var currentSeriesID = seriesIDs[seriesCounter];

					//Unit Info
					var unlockedSeriesUnitInfos = scenarioManager.GetUnlockedUnitsInSeries(currentSeriesID);
					var moduleInfoList = unlockedSeriesUnitInfos.Where( x=>!x.isOnboardingUnit && x.type is UnitType.Module ).ToList();
					var moduleCount = moduleInfoList.Count;

					// Do not spawn the card if there are no modules to add
					// Remove the series ID so that a) we dont waste time processing a series with no content and b) the calcualtion for the number of parents remains acurate
					if (moduleCount == 0)
					{
						// The removal is followed by a step back so the next ID, which slides into
						// this index, is not skipped.
						seriesIDs.RemoveAt(seriesCounter);
						seriesCounter--;
						continue;
					}

					// Spawn card in parent
					var seriesCard = Instantiate(seriesCardPrefab, parent);
					var seriesItem = seriesCard.GetComponent<SeriesItem>();
					var percentage = CalculateSeriesPercentage(currentSeriesID);

					string moduleWord;
					if ( moduleCount > 1 )
						moduleWord = Localisation.GetText("modules");
					else
						moduleWord = Localisation.GetText("module");

					// Setup Series Card UI
					seriesItem.SetUI( Localisation.GetText("manifest/"+ currentSeriesID +"/title"), $"{moduleCount} {moduleWord}", percentage );
					
					// Setup Callback
					var seriesID = currentSeriesID;
					var button = seriesCard.GetComponent<UnityEngine.UI.Button>();
					
					button.onClick.AddListener(() =>
					{
						onSelection?.Invoke(seriesID);
					});
					
					cardCounter++;

				}
				// If no cards where added, destroy the parent object.
				if (cardCounter == 0)
				{
					// Empty pages appear when removals leave fewer series than the page count
					// planned from the original total.
					Destroy(parent.gameObject);
				}
			}
		}
	}
}
