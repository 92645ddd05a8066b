/*
 * On Start, fills the inspector image slots with the sprites of the parent GenericPopupSequence,
 * with slot i taking images[i].
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class GPImageHandler : MonoBehaviour
{
    [Serializable]
    public class ImageFieldClass
    {
        public GameObject fieldParent;
        public Image imageField;
    }
    public List<ImageFieldClass> imageFields = new List<ImageFieldClass>();
    private Mibeza.GenericPopupSequence mainSequence;

    private void Start()
    {
        mainSequence = GetComponentInParent<Mibeza.GenericPopupSequence>();
        Init();
    }
    private void Init()
    {
        for (var i = 0; i < imageFields.Count; i++)
        {
            var @field = imageFields[i];
            // Slots past the end of the array, or with a null sprite, have their parent hidden.
            // For example, with 3 slots and 2 images, slot index 2 fails because 3 > 2, so it is
            // hidden.
            if (i + 1 > mainSequence.images.Length)
            {
                field.fieldParent.SetActive(false);
                continue;
            }

            if (mainSequence.images[i] == null)
            {
                field.fieldParent.SetActive(false);
                continue;
            }

            @field.imageField.sprite = mainSequence.images[i];
        }
    }
}
