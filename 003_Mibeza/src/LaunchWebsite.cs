/*
 * Opens the configured url through Application.OpenURL when OpenURL is called.
 */
using UnityEngine;

public class LaunchWebsite : MonoBehaviour
{
	public string url;
	public void OpenURL()
	{
		Application.OpenURL(url);
	}
}
