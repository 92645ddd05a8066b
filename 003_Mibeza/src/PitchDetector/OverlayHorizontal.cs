/*
 * Draws one prefab instance per silence span across a horizontal UI strip. Each instance is placed
 * at the span's start time and sized to its duration, both scaled by lengthMultiplier.
 * SetOverlaySettings must run before AddOverlays or RemoveOverlay, because it creates the list
 * that both of them read.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PitchDetector
{
    using System.Collections.Generic;
    using UnityEngine;

    public class OverlayHorizontal : MonoBehaviour
    {
        [SerializeField] GameObject prefab;
        private List<RectTransform> overlays;
        private float lengthMultiplier;

        public void SetOverlaySettings(float lengthMultiplier)
        {
            // Created before RemoveOverlay runs, since RemoveOverlay reads Count on it.
            overlays = new List<RectTransform>();
            RemoveOverlay();
            this.lengthMultiplier = lengthMultiplier;
        }

        public void AddOverlays(List<SilenceInformation> silences)
        {
            foreach (var silence in silences)
            {
                GameObject o = Instantiate(prefab, transform);
                RectTransform r = o.GetComponent<RectTransform>();
                // With lengthMultiplier 100, a silence from 1.5 to 2.0 sits at x = 150 and is 50
                // wide. A zero height delta leaves the height to the prefab's anchors.
                r.anchoredPosition = new Vector2(silence.startTime * lengthMultiplier, 0);
                r.sizeDelta = new Vector2((silence.endTime - silence.startTime) * lengthMultiplier, 0);
                overlays.Add(r);
            }

            ShowOverlay();
        }

        private void ShowOverlay()
        {
            foreach (var rect in overlays)
                rect.gameObject.SetActive(true);
        }

        public void RemoveOverlay()
        {
            if (overlays.Count > 0)
            {
                foreach (var rectTransform in overlays)
                {
                    DestroyImmediate(rectTransform.gameObject);
                }
            }

            overlays = new List<RectTransform>();
        }
    }
}
