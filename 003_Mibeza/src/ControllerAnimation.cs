/*
 * Cycles the image through the oculus sprites every 0.75 s in an endless coroutine, wrapping back
 * to the first sprite with a modulo.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ControllerAnimation : MonoBehaviour
{
    public Image image;
    public Sprite[] vive, oculus;

    // Start is called before the first frame update
    void Start()
    {
        StartCoroutine(FlickImage(oculus, 0.75f));
    }

    IEnumerator FlickImage(Sprite[] sprites, float speed = 0.75f)
    {
        int i = 0;
        while (true)
        {
            image.sprite = sprites[i];
            yield return new WaitForSeconds(speed);
            i = (i + 1) % sprites.Length;
        }
    }
}
