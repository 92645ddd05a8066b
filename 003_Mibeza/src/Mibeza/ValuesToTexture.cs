/*
 * Shows an array of floats as a one-pixel-high greyscale texture on a material. Start creates the
 * texture, textureWidth pixels wide, and assigns it. SetValues stores the array, and every Update
 * rewrites each pixel from it, with pixels past the array's end set to black.
 */
using System;
using UnityEngine;

namespace Mibeza
{
    public class ValuesToTexture : MonoBehaviour
    {
        [SerializeField]
        private Material targetMaterial;

        [SerializeField]
        private FilterMode filterMode;

        [SerializeField]
        private int textureWidth = 128;

        public int GraphSize => textureWidth;

        private Texture2D texture;
        private float[] values;

        private void Start()
        {
            // The last argument marks the texture as linear rather than sRGB, so the float values
            // are stored without colour-space conversion.
            texture = new Texture2D(textureWidth, 1, TextureFormat.RGB24, false, true)
            {
                filterMode = filterMode
            };
            targetMaterial.mainTexture = texture;
            targetMaterial.SetFloat("_Slices", textureWidth);
        }

        void SetTexture(float[] values, Texture2D texture)
        {
            for (int i = 0; i < textureWidth; i++)
            {
                var color = i < values.Length
                    ? new Color(values[i], values[i], values[i])
                    : new Color(0, 0, 0);
                texture.SetPixel(i, 0, color);
            }

            texture.Apply();
        }

        private float[] CreateRandomTextData()
        {
            var data = new float[textureWidth];

            for (var i = 0; i < textureWidth; ++i)
                data[i] = UnityEngine.Random.Range(0.0f, 1.0f);

            return data;
        }

        public void SetValues(float[] values)
        {
            // A longer array is rejected rather than truncated, and the previously stored values
            // stay in use.
            if (values.Length > textureWidth)
            {
                Debug.LogError($"Set values length {values.Length} > {textureWidth}");
                return;
            }
            // The array is kept by reference, so later changes the caller makes to it appear on
            // the next Update.
            this.values = values;
        }

        private void Update()
        {
            if (values == null)
            {
                return;
            }
            SetTexture(values, texture);
        }
    }
}
