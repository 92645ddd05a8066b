/*
 * Shows three stacked bands, bottom, middle and top, on a vertical UI axis. Their edges are given
 * in value units and turned into positions by heightMultiplier. SetOverlaySettings hides the bands
 * and stores the scale, and DisplayOverlay then places and reveals them.
 */
using UnityEngine;

namespace PitchDetector
{
    using UnityEngine;
#pragma warning disable 649
    public class OverlayVertical : MonoBehaviour
    {
        [SerializeField] private RectTransform middle;
        [SerializeField] private RectTransform top;
        [SerializeField] private RectTransform bottom;
        private float heightMultiplier;

        public void SetOverlaySettings(float heightMultiplier)
        {
            HideOverlay();
            this.heightMultiplier = heightMultiplier;
        }

        /// <summary>
        /// The edges are expected in the order minY &lt;= midBottomY &lt;= midTopY &lt;= maxY, or a
        /// band gets a negative height. Each band starts at its lower edge: heightMultiplier 2 with
        /// 100, 150, 200, 300 gives bands at 200, 300 and 400, with heights 100, 100 and 200.
        /// Widths are left as they are.
        /// </summary>
        public void DisplayOverlay(float minY, float midBottomY, float midTopY, float maxY)
        {
            bottom.anchoredPosition = new Vector2(0, heightMultiplier * minY);
            middle.anchoredPosition = new Vector2(0, heightMultiplier * midBottomY);
            top.anchoredPosition = new Vector2(0, heightMultiplier * midTopY);

            bottom.sizeDelta = new Vector2(bottom.sizeDelta.x, (midBottomY - minY) * heightMultiplier);
            middle.sizeDelta = new Vector2(middle.sizeDelta.x, (midTopY - midBottomY) * heightMultiplier);
            top.sizeDelta = new Vector2(top.sizeDelta.x, (maxY - midTopY) * heightMultiplier);

            ShowOverlay();
        }

        private void ShowOverlay()
        {
            bottom.gameObject.SetActive(true);
            middle.gameObject.SetActive(true);
            top.gameObject.SetActive(true);
        }

        public void HideOverlay()
        {
            bottom.gameObject.SetActive(false);
            middle.gameObject.SetActive(false);
            top.gameObject.SetActive(false);
        }
    }
}
