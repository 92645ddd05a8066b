/*
 * Shows the given courses as cards, with one tab per distinct visibility value and three cards per
 * page, and passes the clicked course's IDs to the selection listener. A card whose course is
 * missing from the manifest or has an empty pathway sends an error code to the error handler
 * instead. Tabs keep the order in which each visibility first appears in the input. Within a tab,
 * courses are sorted by their title in the current language.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mibeza.Content;
using Mibeza.Utility;

namespace Mibeza
{
	public class CourseSelection
	{
		public string courseID;
		public string assignmentID;
	}
	
	public class CourseSelectionUI : UIPanel, IReturnsSelection<CourseSelection>
	{
		[SerializeField] private Transform container;
		[SerializeField] private GameObject courseButtonPrefab;
		[SerializeField] private GameObject coursePagePrefab;
		[SerializeField] private TMP_Text title;
		[SerializeField] private TMP_Text description;
		[SerializeField] private Pagination pagination;
		[SerializeField] private TabUI tabUI;
		
		private UIWindow uiWindow;
		
		// Events
		private Action<CourseSelection> onSelection;
		private Action onCancel;

		private const string ILOC_COURSES = "dialog/content/courses";
		private const string ILOC_MINUTES = "MINUTES";
		private const string ILOC_UNITS = "UNITS";
		
		public void OnSelection(Action<CourseSelection> listener) => onSelection = listener;

		public void OnCancel(Action listener) => onCancel = listener;

		/// <summary>
		/// The getter reads the pagination's current page, while the setter passes the value to
		/// GotoItem.
		/// </summary>
		public int CurrentPageNumber
		{
			get => pagination.CurrentPage;
			set => pagination.GotoItem(value);
		}

		public void Populate(List<Course> courses)
		{
			uiWindow = GetComponent<UIWindow>();
			
			title.text = Localisation.GetText($"{ILOC_COURSES}/title");
			description.text = "";
			SpawnButtons(courses);

			if (ConfigManager.GetBool("keyboardNavigation", false))
			{
				uiWindow.SetupUIElements();
			}

		}

		private void SpawnButtons(List<Course> courses)
		{
			const int coursesPerPage = 3;

			int totalPages = Mathf.CeilToInt((float)courses.Count / coursesPerPage);
			Transform currentPage = null;
			Transform currentTab = null;

			// Get the current order of the Visibility and order the list before assigning the courses to the tabs.
			List<string> visibilities = courses.Select(x => x.visibility).Distinct().ToList();
			// Sorting by the position of each visibility groups every tab's courses together. A
			// course with no title in the current language sorts as an empty string, ahead of
			// titled ones.
			List<Course> visibilityOrderedCourses = courses.OrderBy(x => visibilities.IndexOf(x.visibility))
				.ThenBy(x => x.title.TryGetValue(AppSettings.CurrentLanguageCode, out var textValue) ? textValue : string.Empty).ToList();

			foreach (string visibility in visibilities)
			{
				int courseCount = visibilityOrderedCourses.Count(c => c.visibility == visibility);
				int totalVisibilityPages = Mathf.CeilToInt((float)courseCount / coursesPerPage);
				currentTab = tabUI.CreateTab(new TabUI.TabData
				{
					tabID = visibility,
					tabDisplayName = Localisation.GetText($"dialog/tabButton/{visibility}")
				}).transform;

				int spawnedCourseCount = 0;
				int index = 0;
				// Pages per tab are rounded up, so 7 courses make 3 pages holding 3, 3 and 1
				// cards.
				for (int i = 0; i < totalVisibilityPages; i++)
				{
					currentPage = Instantiate(coursePagePrefab, currentTab).transform;

					// index is shared by all pages of a tab and starts from the front of the list
					// for each tab, skipping courses of other visibilities; j counts only the
					// cards placed on the current page.
					for (int j = 0;
						j < coursesPerPage && spawnedCourseCount < courseCount && index < visibilityOrderedCourses.Count;
						index++)
					{
						if (visibilityOrderedCourses[index].visibility != visibility)
						{
							continue;
						}
						
						SpawnCourseCard(visibilityOrderedCourses, index, currentPage);
						j++;
						spawnedCourseCount++;
					}
				}
			}
			// An empty course list has no visibilities, so there is no first tab to initialise.
			if (visibilities.Count > 0)
			{
				tabUI.InitialiseTabs(visibilities[0]);
			}
		}

		private void SpawnCourseCard(List<Course> courses, int courseIndex, Transform currentPage)
		{
			Course course = courses[courseIndex];
			CourseSelection selection = new CourseSelection()
			{
				courseID = course.id,
				assignmentID = course.assignmentID
			};

			StatusUI.Status courseStatus = StatusUI.Status.Play;
			// NullOrEmpty is checked last, so it wins over UpdateRequired when both apply.
			if (course.IsInManifest() == false)
			{
				courseStatus = StatusUI.Status.UpdateRequired;
			}
			if (course.IsPathwayEmpty()) {
				courseStatus = StatusUI.Status.NullOrEmpty;
			}

			GameObject courseButton = Instantiate(courseButtonPrefab, currentPage);
			// The status is fixed when the card is built, and the click handler uses that captured
			// value.
			courseButton.GetComponent<Button>().onClick.AddListener(() => SetupButtonListener(courseStatus, selection));
			UIInput.UpdateSpeechKey(courseButton.GetComponent<Selectable>(), Localisation.GetLocalised(course.title));

			float userProgress = course.GetUserProgressViaLockedUnits();
			// A zero course duration falls back to the sum of the unit durations, so units of 10
			// and 15 minutes show 25.
			int duration = course.duration == 0 ? course.units.Sum(x => x.duration) : course.duration;
			courseButton.GetComponent<CourseItem>().SetUI(Localisation.GetLocalised(course.title), $"{course.GetUnitCount()} {Localisation.GetText(ILOC_UNITS)}, {duration} {Localisation.GetText(ILOC_MINUTES)}", userProgress, courseStatus);
		}
		
		/// <summary>
		/// A blocked status passes an error code and an empty callback to the error handler and
		/// never reaches the selection listener.
		/// </summary>
		private void SetupButtonListener(StatusUI.Status courseStatus, CourseSelection selection)
		{
			if (courseStatus == StatusUI.Status.UpdateRequired)
			{
				Singleton<ErrorHandlingManager>.Instance.HandleError("E006", null, () => { });
				return;
			}

			if (courseStatus == StatusUI.Status.NullOrEmpty) {
				Singleton<ErrorHandlingManager>.Instance.HandleError("E007", null, () => { });
				return;
			}

			onSelection?.Invoke(selection);
		}
	}
}
