/*
 * Builds the category picker. Populate reads the user's session config to see whether any modules
 * or courses exist, then shows either the button container or the content-unavailable object and
 * sets the localised texts. It then spawns one button per category, taking the self-serve or the
 * class list depending on the content mode. Each button's count comes from GetCounterText, and a
 * zero count hides the button. A click maps the category through GetNextPage and passes the result
 * to the single listener set by OnSelection, so that listener should be set before the user can
 * click.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mibeza.Content;
using Mibeza.Utility;

namespace Mibeza
{
    public class CategorySelectionUI : UIPanel, IReturnsSelection<PanelType>
    {
        [SerializeField] private Transform contentContainer;
        [SerializeField] private Transform contentUnavailableObject;
        [SerializeField] private GameObject categoryButtonPrefab;
        [SerializeField] private TMP_Text title;
        [SerializeField] private TMP_Text description;
        /// <summary>
        /// The content mode picks which list is used, and the order of its entries is the order in
        /// which the buttons are created.
        /// </summary>
        [SerializeField] private List<PanelType> selfServeCategories = new List<PanelType>();
        [SerializeField] private List<PanelType> classCategories = new List<PanelType>();

        private bool modulesAvailable;
        private bool coursesAvailable;
        private UIWindow uiWindow;
        
        private const string ILOC_CATEGORY = "dialog/content/category";

        /// <summary>
        /// Each slot holds one delegate, so a later OnSelection or OnCancel call replaces the
        /// earlier listener rather than adding to it.
        /// </summary>
        private Action<PanelType> onSelection;
        private Action onCancel;

        public void OnSelection(Action<PanelType> listener)
        {
            onSelection = listener;
        }

        public void OnCancel(Action listener)
        {
            onCancel = listener;
        }

        public void Populate()
        {
            // Cached here for the keyboard-navigation setup at the end of this method.
            uiWindow = GetComponent<UIWindow>();
            
            var userSessionConfig = Singleton<UserProfileManager>.Instance.userProfile.userSessionConfig;
            modulesAvailable = userSessionConfig.AvailableContentDictionary != null && userSessionConfig.AvailableContentDictionary.Count > 0;
            coursesAvailable = userSessionConfig.AvailableCourses != null && userSessionConfig.AvailableCourses.Count > 0;

            // Only modules and courses decide this, so with neither of them the container is
            // hidden even when exercises or simulators exist.
            bool panelsAvailableToUser = (modulesAvailable || coursesAvailable);
            contentContainer.gameObject.SetActive(panelsAvailableToUser);
            contentUnavailableObject.gameObject.SetActive(!panelsAvailableToUser);

            title.text = Localisation.GetText("dialog/content/category/title");
            // The description is blanked whenever the unavailable object is shown instead of the
            // buttons.
            description.text = panelsAvailableToUser ? Localisation.GetText("dialog/content/category/description") : "";
            
            SpawnCategoryButtons();
            
            // Runs after SpawnCategoryButtons so the newly created buttons exist when the window
            // sets up its elements.
            if (ConfigManager.GetBool("keyboardNavigation"))
            {
                uiWindow.SetupUIElements();
            }

        }

        /// <summary>
        /// Modules leads to the Series page, while Courses, Exercises, Simulators and ModulesFlat
        /// map to themselves. Any other value gives None.
        /// </summary>
        private PanelType GetNextPage(PanelType pageType)
        {
            var nextPage = PanelType.None;

            switch (pageType)
            {
                case PanelType.Modules:
                    nextPage = PanelType.Series;
                    break;
				case PanelType.Courses:
					nextPage = PanelType.Courses;
                    break;
                case PanelType.Exercises:
                    nextPage = PanelType.Exercises;
                    break;
                case PanelType.Simulators:
                    nextPage = PanelType.Simulators;
                    break;
                case PanelType.ModulesFlat:
                    nextPage = PanelType.ModulesFlat;
                    break;
                default:
                    nextPage = PanelType.None;
                    break;
            }
            return nextPage;
        }

        private void SpawnCategoryButtons()
        {

            // Each call adds buttons under contentContainer, and nothing here removes ones created
            // earlier.
            foreach (var category in ContentTracker.UserContentMode == ContentTracker.Mode.SelfServe ? selfServeCategories : classCategories)
            {
                var categoryName = category.ToString().ToLower();
                var item = Instantiate(categoryButtonPrefab, contentContainer);
                var button = item.GetComponent<UnityEngine.UI.Button>();
                // Computed once at spawn time and captured by the click handler, so a click uses
                // this value rather than a fresh count.
                var count = GetCounterText(category);

                button.onClick.AddListener(() =>
                {
                    // A flat module list switches to the series view at ten or more modules. For
                    // example, ModulesFlat with 12 modules becomes Modules, which GetNextPage
                    // turns into Series, while ModulesFlat with 9 stays ModulesFlat.
                    var pageType = category == PanelType.ModulesFlat && count >= 10 ? PanelType.Modules : category;
                    onSelection?.Invoke(GetNextPage(pageType));
                });
                
                UIInput.UpdateSpeechKey(button, Localisation.GetText($"{ILOC_CATEGORY}/{categoryName}/title"));

                // A zero-count button is hidden, but it still receives its CategoryItem data
                // below.
                if (count == 0)
                {
                    button.gameObject.SetActive(false);
                }

                var cat = item.GetComponent<CategoryItem>();
                cat.Set(category, count);
            }
        }

        /// <summary>
        /// Returns the number shown on a category's button, and any category outside the listed
        /// cases counts as 0.
        /// </summary>
        private int GetCounterText(PanelType type)
        {
            int count = 0;
            switch (type)
            {
                case PanelType.Modules:
                case PanelType.ModulesFlat:
                    var allowedModules = Singleton<UserProfileManager>.Instance.userProfile.userSessionConfig.AvailableContentDictionary;
                    // Counts manifest modules that appear in the user's available-content
                    // dictionary; a null dictionary counts as none.
                    count = Enumerable.Count(ScenarioManifest.GetUnitInfosByType(Singleton<ScenarioManager>.Instance.Manifest.units.ToList(), UnitType.Module, false),
                        x => allowedModules != null && allowedModules.ContainsKey(x.ID));
                    break;
                case PanelType.Courses:
					// A null AvailableCourses counts as none, matching Populate.
					count = Singleton<UserProfileManager>.Instance.userProfile.userSessionConfig.AvailableCourses?.Count ?? 0;
					break;
                case PanelType.Exercises:
                    // Unlike modules, exercises and simulators are not filtered against the user's
                    // available content. Simulators also pass true as the third argument where the
                    // other types pass false.
                    count = ScenarioManifest.GetUnitInfosByType(Singleton<ScenarioManager>.Instance.Manifest.units.ToList(), UnitType.Exercise, false).Count;
                    break;
                case PanelType.Simulators:
                    count = ScenarioManifest.GetUnitInfosByType(Singleton<ScenarioManager>.Instance.Manifest.units.ToList(), UnitType.Simulator, true).Count;
                    break;
                default:
                    break;
            }

            return count;

        }
    }
}
