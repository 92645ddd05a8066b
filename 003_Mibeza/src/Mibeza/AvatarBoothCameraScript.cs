/*
 * Photographs each child of a parent transform in turn, with only that child shown, and saves a
 * PNG named after it into a set folder.
 */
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
  
  private void PhotoAllAvatars()
  {
    string avatarName = "temp";
    // With children A, B and C, this takes three shots and writes path/A.png, path/B.png and
    // path/C.png in child order, each with only that child active.
    for (int loop = 0; loop < avatarsParent.childCount; loop++)
    {
      for( int childIndex = 0; childIndex < avatarsParent.childCount; childIndex++ )
      {
        avatarsParent.GetChild(childIndex).gameObject.SetActive(loop == childIndex);

        if ( loop == childIndex )
        {
          avatarName = avatarsParent.GetChild(childIndex).gameObject.name;
        }
      }
      
      screenshotCamera.SnapshotTo(Path.Combine(path, $"{avatarName}.png"));
    }
  }
}
}
