/*
 * Holds references to a preview's content object and to the object that carries its target raw
 * image.
 */
using UnityEngine;

public class SlidePreviewTarget : MonoBehaviour
{
    #region Public

    public GameObject content;
    public GameObject targetRawImage;

    #endregion

}
