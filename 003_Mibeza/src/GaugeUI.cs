/*
 * Shows an integer percentage as an image fill and a text.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GaugeUI : MonoBehaviour
{
	[SerializeField]
	private Image fillImage;

	[SerializeField]
	private TextMeshProUGUI text;

	public void UpdateGauge(int value, string descriptor)
	{
		// For example, 45 fills 0.45 and reads "45%". Values outside 0–100 clamp the fill but not
		// the text.
		fillImage.fillAmount = Mathf.Clamp01(value / 100f);
		text.text = $"{value}{descriptor}";
	}
}
