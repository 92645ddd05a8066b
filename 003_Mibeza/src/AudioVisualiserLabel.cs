/*
 * Each frame writes the visualiser's ValueRange minimum, rounded down, or maximum, rounded up, as
 * a hertz label; Start must find a TextMeshProUGUI on the same object.
 */
using TMPro;
using UnityEngine;

public class AudioVisualiserLabel : MonoBehaviour
{
	[UnityEngine.Serialization.FormerlySerializedAs("src")]
	public AudioVisualiserUI visualiser;

	private TextMeshProUGUI text;
	public MinMax minMax = MinMax.Min;

	public enum MinMax { Min, Max }

	void Start()
	{
		text = GetComponent<TextMeshProUGUI>();
	}

	void Update()
	{
		if (minMax == MinMax.Min)
		{
			text.text = Mathf.FloorToInt(visualiser.ValueRange.x).ToString() + "hz";
		}
		else
		{
			text.text = Mathf.CeilToInt(visualiser.ValueRange.y).ToString() + "hz";
		}
	}
}
