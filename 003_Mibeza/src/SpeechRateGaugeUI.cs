using UnityEngine;
using DG.Tweening;
using UnityEngine.UI;
using TMPro;
using System.Runtime.CompilerServices;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;

/// <summary>
/// Updates a 3D animator to visualise the player's speech rate
/// </summary>
public class SpeechRateGaugeUI : Mibeza.ScriptTarget
{
	/// <summary>
	/// Serialised pair of bounds used by Remap; min and max must differ or the remap divides by
	/// zero.
	/// </summary>
	[System.Serializable]
	private class BlendRange
	{
		public float min;
		public float max;
	}

	[SerializeField]
	private Animator animator;

	[SerializeField]
	private BlendRange wpmRange;
	[SerializeField]
	private BlendRange animatorRange;

	[SerializeField]
	private TextMeshProUGUI currentWpmText;

	private float currentAnimatorValue;
	private float newAnimatorValue;

	/// <summary>
	/// Must match the float parameter name on the animator's blend tree.
	/// </summary>
	private const string animatorParameterID = "Blend";

	private TweenerCore<float, float, FloatOptions> blendAnimationTween;

	/// <summary>
	/// Set the animator to the lowest point of its range
	/// </summary>
	private void Awake()
	{
		// Awake snaps straight to the minimum without a tween so the gauge starts at rest.
		animator.SetFloat(animatorParameterID, animatorRange.min);
		currentAnimatorValue = animatorRange.min;
	}

	/// <summary>
	/// Reset the pointer animation back to the lowest point
	/// </summary>
	private void ResetPointer()
	{
        blendAnimationTween?.Kill();

		newAnimatorValue = animatorRange.min;

		currentWpmText.text = "0";

		// This tween is not stored in blendAnimationTween, so a later reset cannot kill it.
		DOTween.To(() => currentAnimatorValue, x => animator.SetFloat(animatorParameterID, currentAnimatorValue = x), newAnimatorValue, 1f).SetEase(Ease.InOutSine);
	}

    /// <summary>
    /// Execute a command passed in from an outside script target.
    ///
    /// Example commands:
    /// - "reset" : Reset the pointer back to the lowest point
    /// - any number : The WPM value to display
    /// </summary>
    /// <param name="action">The command to be executed</param>
    public override void SetCommand(string action)
    {
        // Case-insensitive, so "Reset" and "RESET" also reset the pointer.
        if (string.Compare(action, "reset", System.StringComparison.InvariantCultureIgnoreCase) == 0)
        {
			ResetPointer();
        }
		else
		{
			// Any other command must parse as a float; non-numeric text throws a FormatException
			// here.
			UpdateAnimationBlendTree(float.Parse(action));
		}
    }

	/// <summary>
	/// Animates the blend tree value and text to match the supplied WPM value
	/// </summary>
	/// <param name="wpmValue">The WPM value to use</param>
	private void UpdateAnimationBlendTree(float wpmValue)
	{
		if (animator == null)
		{
			return;
		}

		// Example: wpmRange 0 to 200 and animatorRange 0 to 1 turn 150 WPM into 0.75. Values
		// outside wpmRange are not clamped.
		newAnimatorValue = Remap(wpmValue, wpmRange.min, wpmRange.max, animatorRange.min, animatorRange.max);

		currentWpmText.text = wpmValue.ToString("0");

		// Tweens from the current displayed value, so a new reading part way through starts from
		// where the pointer is now.
		blendAnimationTween = DOTween.To(() => currentAnimatorValue, x => animator.SetFloat(animatorParameterID, currentAnimatorValue = x), newAnimatorValue, 1f).SetEase(Ease.InOutSine);
	}

	/// <summary>
	/// Converts a value from one range to another value in a new range
	/// </summary>
	/// <param name="value">Value you want to convert</param>
	/// <param name="from1">Low range of the input value</param>
	/// <param name="to1">High range of the input value</param>
	/// <param name="from2">Low range of the output value</param>
	/// <param name="to2">High range of the output value</param>
	/// <returns>The converted value</returns>
	private float Remap(float value, float from1, float to1, float from2, float to2)
	{
		// Linear mapping; if to1 equals from1 the result is infinity or NaN.
		return (value - from1) / (to1 - from1) * (to2 - from2) + from2;
	}
}
