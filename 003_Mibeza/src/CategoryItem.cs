/*
 * Fills one category tile from a PanelType and an item count. Title and description keys are built
 * from the lower-cased enum name, and the subtitle pairs the count with a singular or plural noun.
 * The icon comes from the inspector mapping table.
 */
using Mibeza;
using Mibeza.Content;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class CategoryItem : MonoBehaviour
{
	/// <summary>
	/// Inspector entry that pairs a panel type with the sprite shown for it.
	/// </summary>
	[Serializable]
	public struct PanelTypeIconMapping
	{
		public PanelType panelType;

		public Sprite sprite;
	}

	[SerializeField]
	private TMP_Text title;

	[SerializeField]
	private TMP_Text subtitle;

	[SerializeField]
	private TMP_Text description;

	[SerializeField]
	private Image icon;

	[SerializeField]
	private PanelTypeIconMapping[] icons;

	private const string ILOC_CATEGORY = "dialog/content/category";

	public void Set(PanelType category, int count)
	{
		string text = "";
		// Courses use the pathway nouns, and every other category uses the unit nouns. Only a
		// count of exactly 1 takes the singular, so 0 reads as "0" followed by the plural word.
		if (category == PanelType.Courses)
		{
			text = Localisation.GetText("PATHWAYS");
			if (count == 1)
			{
				text = Localisation.GetText("PATHWAY");
			}
		}
		else
		{
			text = Localisation.GetText("UNITS");
			if (count == 1)
			{
				text = Localisation.GetText("UNIT");
			}
		}
		// For PanelType.Courses this builds the key "dialog/content/category/courses/title".
		title.text = Localisation.GetText("dialog/content/category/" + category.ToString().ToLower() + "/title");
		description.text = Localisation.GetText("dialog/content/category/" + category.ToString().ToLower() + "/description");
		subtitle.text = $"{count} {text}";
		// FirstOrDefault over a struct array yields a default mapping when no entry matches, so
		// the sprite becomes null instead of throwing.
		icon.sprite = icons.FirstOrDefault((PanelTypeIconMapping x) => x.panelType == category).sprite;
	}
}
