/*
 * Lists exercise units as paged cards, filtered by the tag list shared through
 * ContentTracker.exerciseFilters, and passes the clicked unit to the OnSelection listener.
 * SetupPopup wires the filter panel's buttons and builds the first browser view. Opening the
 * filter panel creates one toggle per content tag. Confirming writes the ticked tags back to the
 * shared list, and both confirm and close destroy the old cards and rebuild the browser once the
 * filter panel has faded out. After each rebuild, pagination opens on the first card that is
 * neither completed nor onboarding.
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
	public class ExerciseSelectionUI : UIPanel, IReturnsSelection<DownloadableSelection>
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

		[Header("Browser panel")]
		[SerializeField]
		private UIPanel contentPanel;

		[Header("Filter panel")]
		[SerializeField]
		private UIPanel filterPanel;

		[SerializeField]
		private TMP_Text filterTitle;
		[SerializeField]
		private Button openFilterButton;
		[SerializeField]
		private Button resetFilterButton;
		[SerializeField]
		private Button confirmFilterButton;
		[SerializeField]
		private Button closeFilterButton;
		[SerializeField]
		private GameObject filterButtonPrefab;
		[SerializeField]
		private Transform filterButtonsContainer;

		/// <summary>
		/// Cards from the latest CreateUnitButtons call; cleared at each rebuild, and its count
		/// decides whether pagination jumps to a card.
		/// </summary>
		private List<LargeUnitItem> unitItems = new List<LargeUnitItem>();
		private List<FilterUI> filters = new List<FilterUI>();
		/// <summary>
		/// Position of the first card whose unit is neither completed nor onboarding; it stays 0
		/// when there is no such card.
		/// </summary>
		private int focusIndex = 0;

		private bool foundFocusIndex = false;
		private int lastSelectedIndex = -1;
		private UIWindow uiWindow;
		private List<string> currentFilters = new List<string>();

		private const string TAGS_LOCALISATION = "tags";

		private Action<DownloadableSelection> onSelectionMade;
		private Action onCancelSelection;

		private const string ILOC_EXERCISE = "dialog/content/exercises";

		public void OnSelection(Action<DownloadableSelection> listener) => onSelectionMade = listener;
		public void OnCancel(Action listener) => onCancelSelection = listener;

		public int CurrentPageNumber
		{
			get => pagination.CurrentPage;
			set => pagination.GotoItem(value);
		}

		public void SetupPopup()
		{
			uiWindow = GetComponent<UIWindow>();

			title.text = Localisation.GetText( "dialog/content/exercises/title" );
			filterTitle.text = Localisation.GetText( "dialog/content/exercises/filter/title" );
			filterPanel.gameObject.SetActive(false);
			contentPanel.gameObject.SetActive(true);

			// The filter toggles are built before the content panel fades out, so they already
			// exist when the filter panel appears.
			openFilterButton.onClick.AddListener ( () =>
			{
				SetFiltersPopup();
				contentPanel.Hide ( () =>
				{
					filterPanel.Show();
				});
			});

			confirmFilterButton.onClick.AddListener ( () =>
			{
				// Filters are stored first, so SetBrowserPopup, run after the fade, reads the new
				// tag list; old cards are destroyed here because CreateUnitButtons only adds
				// cards.
				ApplyFilters();
				foreach(Transform child in container)
				{
					Destroy(child.gameObject);
				}
				filterPanel.Hide( () =>
				{
					SetBrowserPopup();
					contentPanel.Show();
					// SetFiltersPopup creates new toggles each time the panel opens, so the old
					// ones are removed here.
					foreach(Transform child in filterButtonsContainer)
					{
						Destroy(child.gameObject);
					}
				});
			});

			resetFilterButton.onClick.AddListener ( () =>
			{
				ResetFilters();
			});
			

			// Close ignores the toggle states and rebuilds the browser from whatever tag list is
			// already stored.
			closeFilterButton.onClick.AddListener ( () =>
			{
				foreach(Transform child in container)
				{
					Destroy(child.gameObject);
				}
				filterPanel.Hide( () =>
				{
					SetBrowserPopup();
					contentPanel.Show();
					foreach(Transform child in filterButtonsContainer)
					{
						Destroy(child.gameObject);
					}
				});
			});

			SetBrowserPopup();
			currentFilters = ContentTracker.exerciseFilters;
		}

		/// <summary>
		/// Unticks every toggle and empties the stored tag list at once, so the browser shows the
		/// unfiltered list even if the panel is then closed rather than confirmed.
		/// </summary>
		public void ResetFilters()
		{
			if(filters != null || filters.Count != 0)
			{
				foreach(FilterUI filter in filters)
				{
					filter.SetValue(false);
				}
			}
			ContentTracker.exerciseFilters = new List<string>();
		}

		/// <summary>
		/// Replaces the shared tag list with the IDs of the ticked toggles; if none is ticked, the
		/// list is left empty.
		/// </summary>
		private void ApplyFilters()
		{
			ContentTracker.exerciseFilters = new List<string>();
			foreach(FilterUI filter in filters)
			{
				if(filter.GetValue())
				{
					ContentTracker.exerciseFilters.Add(filter.ID);
				}
			}
		}

		/// <summary>
		/// Picks exercise units from the manifest, narrows them by the stored tags and builds the
		/// cards. Pagination then opens on the focus card, or its delimiters are removed when no
		/// card was made.
		/// </summary>
		private void SetBrowserPopup( )
		{
			List<UnitInfo> exercisesUnitInfos = ScenarioManifest.GetUnitInfosByType(Singleton<ScenarioManager>.Instance.Manifest.units.ToList(), UnitType.Exercise);
			List<UnitInfo> filteredExercisesUnitInfos = ScenarioManifest.FilterUnitInfosByTags(exercisesUnitInfos, ContentTracker.exerciseFilters);

			CreateUnitButtons(filteredExercisesUnitInfos);

			contentPanel.gameObject.SetActive(true);
			pagination.Setup();

			if (unitItems.Count > 0)
			{
				pagination.GotoItem(focusIndex);
			}
			else
			{
				pagination.RemoveDelimiters();
			}

			RefreshUIWindow();
		}
		
		private void SetFiltersPopup()
		{
			filters = new List<FilterUI>();
			foreach(string filterTag in ContentTags.tags)
			{
				FilterUI filterButton = Instantiate(filterButtonPrefab, filterButtonsContainer).GetComponent<FilterUI>();

				// A toggle starts ticked when its tag is already in the stored list, so reopening
				// the panel shows the last applied choice.
				bool flag = ContentTracker.exerciseFilters.Any(element => element == filterTag);
				filterButton.SetupFilter(filterTag, flag, Localisation.GetText("tags/" + filterTag));
				filters.Add(filterButton);
			}
			RefreshUIWindow();
		}

		/// <summary>
		/// Each unit gets its own page object holding one card.
		/// </summary>
		private void CreateUnitButtons(IReadOnlyList<UnitInfo> exercises )
		{
			var profileManager = Singleton<UserProfileManager>.Instance;
			if (!profileManager)
				Debug.LogError("No profile manager");

			foundFocusIndex = false;
			focusIndex = 0;
			var count = 0;
			unitItems.Clear();
			
			if (exercises.Count == 0)
			{
				description.text = Localisation.GetText( "errors/noContent/text" );
			}
			else
			{
				for ( int i = 0; i < exercises.Count; i ++ )
				{
					var currentModuleInfo = exercises[ i ];
					var page = Instantiate( pagePrefab, container );
					var buttonObj = Instantiate( buttonPrefab, page.transform );
					var exerciseItem = buttonObj.GetComponent<LargeUnitItem>();

					// A fresh copy of i, so each click handler keeps its own position instead of
					// the loop's final value.
					int index = i;

					unitItems.Add( exerciseItem );

					exerciseItem.Populate( exercises[ i ], () =>
					{
						lastSelectedIndex = index;
						
						var downloadableSelection = new DownloadableSelection( currentModuleInfo, exerciseItem );
						onSelectionMade?.Invoke( downloadableSelection );
					});

					// For units [completed, onboarding, new, new], focusIndex becomes 2.
					if ( !foundFocusIndex && !profileManager.userProfile.ModuleProgression.HasCompleted( currentModuleInfo.ID ) && !currentModuleInfo.isOnboardingUnit )
					{
						focusIndex = count;
						foundFocusIndex = true;
					}

					// Each card fades in from transparent over half a second.
					buttonObj.GetComponent<CanvasGroup>().DOFade(1, 0.5f).From( 0 );

					count++;
				}
			}
		}

		/// <summary>
		/// Navigation elements are gathered again only when the keyboardNavigation flag is on,
		/// since cards and toggles are created and destroyed at runtime.
		/// </summary>
		private void RefreshUIWindow()
		{
			if (ConfigManager.GetBool("keyboardNavigation"))
			{
				uiWindow.SetupUIElements();
			}
		}
	}
}
