using System.IO;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza
{
public class AvatarBoothCameraScript : MonoBehaviour
{
	[SerializeField]
	private SimpleCameraScreenshot screenshotCamera;
  [SerializeField]
  private Transform avatarsParent;
  [SerializeField]
  private string path;

  private void Start()
	{
	  avatarsParent = avatarsParent ?? transform;
	}
  
  /// <summary>
  /// Activates one child at a time and saves a PNG named after it into path.
  /// </summary>
  private void PhotoAllAvatars()
  {
    string avatarName = "temp";
    for (int loop = 0; loop < avatarsParent.childCount; loop++)
    {
      for( int mash = 0; mash < avatarsParent.childCount; mash++ )
      {
        // Exactly one child is active for each shot; the others are turned off.
        avatarsParent.GetChild(mash).gameObject.SetActive(loop == mash);

        if ( loop == mash )
        {
          avatarName = avatarsParent.GetChild(mash).gameObject.name;
        }
      }
      
      // For example, a child named "A" is saved as path/A.png. Children with the same name
      // overwrite each other's file.
      screenshotCamera.SnapshotTo(Path.Combine(path, $"{avatarName}.png"));
    }
  }
}
}
