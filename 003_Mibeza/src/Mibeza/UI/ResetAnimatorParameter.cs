/*
 * Sets a named float or integer parameter on this GameObject's Animator back to zero.
 */
using UnityEngine;

namespace Mibeza.UI
{
	public class ResetAnimatorParameter: MonoBehaviour
	{
		public void ResetFloatParameter(string parameterID)
		{
			GetComponent<Animator>().SetFloat(parameterID,0.0f);
		}
		
		public void ResetIntParameter(string parameterID)
		{
			GetComponent<Animator>().SetInteger(parameterID,0);
		}
	}
}
