/*
 * Lists the units of one course as numbered cards, eight per page, and hands a
 * DownloadableSelection for the clicked unit to the selection listener. The course is looked up by
 * assignment ID when courseID is null or empty, and by course ID otherwise. Pagination is set up
 * only after SpawnButtons has filled the container.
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
	public class CourseUnitSelectionUI : UIPanel, IReturnsSelection<DownloadableSelection>
	{
		[SerializeField] private Transform container;
		[SerializeField] private GameObject unitButtonPrefab;
		[SerializeField] private GameObject unitPagePrefab;
		[SerializeField] private TMP_Text titleText;
		[SerializeField] private TMP_Text descriptionText;
		[SerializeField] private Pagination pagination;
		
		private UIWindow uiWindow;
		List<Unit> units = new List<Unit>();

		// Events
		private Action<DownloadableSelection> onSelection;
		private Action onCancel;

		private const string ILOC_UNITS = "dialog/content/units";
		private const string ILOC_MINUTES = "MINUTES";

		public void OnSelection(Action<DownloadableSelection> listener) => onSelection = listener;
		public void OnCancel(Action listener) => onCancel = listener;

		public void Populate(string courseID,string assignmentID)
		{
			uiWindow = GetComponent<UIWindow>();
			
			var course = string.IsNullOrEmpty(courseID) ?
				UserSessionConfig.GetCourseByAssignmentID(assignmentID) : UserSessionConfig.GetCourseByID(courseID);

			titleText.text = Localisation.GetLocalised(course.title);
			units = course.units.ToList();
			SpawnButtons(courseID,assignmentID);
			pagination.Setup();
			if (ConfigManager.GetBool("keyboardNavigation", false))
			{
				uiWindow.SetupUIElements();
			}

		}

		private void SpawnButtons(string courseID,string assignmentID)
		{
			const int unitsPerPage = 8;
			// Pages are rounded up, and currentUnitCount carries over between pages, so 20 units
			// give pages of 8, 8 and 4 cards numbered 1 to 20.
			int totalPages = Mathf.CeilToInt((float)units.Count / unitsPerPage);
			Transform currentPage = null;

			int currentUnitCount = 0;
			for (int i = 0; i < totalPages; i++)
			{
				currentPage = Instantiate(unitPagePrefab, container).transform;

				for (int j = 0; j < unitsPerPage && currentUnitCount < units.Count; j++, currentUnitCount++)
				{
					string scenarioId = units[currentUnitCount].contentId;
					string uniqueUnitId = units[currentUnitCount].id;
					Unit unitInfo = units[currentUnitCount];
					GameObject unitButton = Instantiate(unitButtonPrefab, currentPage);

					// The manifest entry is found by the unit's contentId, while unitInfo is the
					// course's own unit record; both go into the selection.
					var unit = Singleton<ScenarioManager>.Instance.Manifest.GetUnitInfoWithID(scenarioId);

					var unitItem = unitButton.GetComponent<CourseUnitItem>();
					// The listener captures unit, unitItem and unitInfo, which are declared inside
					// the loop, so each card keeps its own values; a new selection object is made
					// on every click.
					unitButton.GetComponent<Button>().onClick.AddListener(() =>
					{
						var unitSelection = new DownloadableSelection(unit,unitItem, unitInfo);
						onSelection?.Invoke(unitSelection);
					});

					UnitMenuType unitMenuType = Unit.GetMenuType(units[currentUnitCount], Singleton<ScenarioManager>.Instance.GetUnitInfoByID(scenarioId));

					// The second label line joins the unit's duration with the localised text
					// keyed by the lowercased menu type name.
					unitItem.SetUnit(Localisation.GetLocalised(units[currentUnitCount].title), $"{units[currentUnitCount].duration} {Localisation.GetText(ILOC_MINUTES)} {Localisation.GetText(unitMenuType.ToString().ToLower())}", currentUnitCount + 1, unit,courseID,assignmentID,uniqueUnitId);
				}
			}
		}
	}
}
