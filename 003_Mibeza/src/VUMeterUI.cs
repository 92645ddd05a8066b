/*
 * Lights a row of child images as a level meter. Start collects the Image components on direct
 * children in sibling order. SetLevel only stores the level, and Update applies it each frame by
 * picking each image's colour from the gradient.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class VUMeterUI : MonoBehaviour, IVUMeter
{
    private List<Image> images = new List<Image>();
    [SerializeField] Gradient color;
    [SerializeField] float scale;
    private void Start () 
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            var image = transform.GetChild(i).gameObject.GetComponent<Image>();
            if (image)
            {
                images.Add(image);
            }
        }
        SetImageColors(0);
    }
    
    private void SetImageColors(float level)
    {
        var len = images.Count;
        for (int i = 0; i < len; i++)
        {
            // Earlier children get a larger factor. For example, with 5 images, scale 0.2 and
            // level 0.5, image 0 samples 0.5 and image 4 samples 0.1.
            images[i].color = color.Evaluate(Mathf.Clamp01(level * (len - i) * scale));
        }
    }

    private float currentLevel = 0;
    
    private void Update()
    {
        SetImageColors(currentLevel);
    }
    
    public void SetLevel(float level)
    {
        currentLevel = level;
    }
}
