/*
 * Base for list items that react to download progress. The default HandleDownloadUI does nothing.
 */
using UnityEngine;

public class Downloadable : MonoBehaviour
{
	public virtual void HandleDownloadUI()
	{
	}
}
