using UnityEngine;
using UnityEngine.Serialization;

public class TextMeshSharpener : MonoBehaviour
{
    private void Start()
    {
        TextMesh tm = GetComponent<TextMesh>();
        float heightUnits = 2.0f * Camera.main.orthographicSize;
        //Scree.height  is the canvas heigth
        float texelsPerPixel = heightUnits / Camera.main.pixelHeight;

        //32 is roughly the number of pixels per unit in the TextMesh, therefore 1/32 = 0.03125
        float pixelsPerUnit = 32;

        //Store the fontsize to restore it afterwards
        int fsize = tm.fontSize;
        if (fsize <= 0)
            return;


        //Change the fontsize so it matches the current canvas heigth and camera ortographic size
        tm.fontSize = Mathf.Max(1, Mathf.RoundToInt(tm.fontSize / (texelsPerPixel * pixelsPerUnit)));

        //Store the difference between the original fontsize and the modified in a variable to adjust the textSize
        float textScale = (float)fsize/tm.fontSize;
        //Change the textSize proportionally to the modified fontsize so it mantains scale
        transform.localScale *= textScale;
            
    }
}
