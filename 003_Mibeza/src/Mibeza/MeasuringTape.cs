using System;
using UnityEngine;
using TMPro;

namespace Mibeza
{

    /// <summary>
    /// This is responsible for showing the yellow measuring tape tool -
    /// usable in the module for showing the width of doors (see
    /// CheckRoomAccess). Each tape end can be set to follow the given
    /// transform, and the measurement text can be set to show custom
    /// text.
    /// </summary>
    public class MeasuringTape : MonoBehaviour
    {
        [SerializeField] SpriteRenderer measure = default;
        [SerializeField] Transform point1 = default;
        [SerializeField] Transform point2 = default;
        [SerializeField] float height = 0.05f;
        [SerializeField] Vector3 rotOffset = new Vector3(0, 90.0f, 0);
        [SerializeField] Vector2 minmaxDistance = new Vector2(0.15f, 0.50f);
        [SerializeField] float fadeOutDistance = 0.02f;

        [SerializeField] TextMeshProUGUI text = default;
        [SerializeField] string textFormat = "Should Width\n{0} cm";

        Vector3 p1;
        Vector3 p2;

        float distance = 0;

        // Points can be either directly set...
        public void SetPoints(Vector3 p1s, Vector3 p2s) {
            p1 = p1s;
            p2 = p2s;
        }

        // or set to follow the transforms given here
        public void SetPoints(Transform from, Transform to) {
            point1 = from;
            point2 = to;
        }

        public float Length => distance;

        /// <summary>
        /// Followed transforms win over SetPoints(Vector3, Vector3): while point1 or point2 is set,
        /// it overwrites the directly set point every frame.
        /// </summary>
        void Update() {
            if (point1)
                p1 = point1.position;

            if (point2)
                p2 = point2.position;

            Vector3 mid = (p1 + p2) * 0.5f;
            distance = Vector3.Distance(p1, p2);

            measure.transform.position = mid;
            // The sprite faces along the line between the ends; if both ends coincide the
            // direction is zero and LookRotation gets no usable direction.
            measure.transform.rotation = Quaternion.LookRotation((p1 - mid).normalized, Vector3.up);
            measure.transform.Rotate(rotOffset);

            // Sprite width equals the world distance, so the sprite's draw mode must allow
            // resizing for this to show.
            measure.size = new Vector2(distance, height);

            if(!String.IsNullOrEmpty(textFormat))
                text.text = string.Format(textFormat, (int)(distance * 100.0f));

            // Alpha is 1 inside the min..max range and fades to 0 over fadeOutDistance outside it;
            // with defaults, fully visible from 0.15 to 0.50 m, invisible below 0.13 m or above
            // 0.52 m, and 0.5 at 0.14 m.
            float strength = Mathf.InverseLerp(minmaxDistance.x - fadeOutDistance, minmaxDistance.x, distance) *
                (1 - Mathf.InverseLerp(minmaxDistance.y, minmaxDistance.y + fadeOutDistance, distance));

            Color c = Color.white;
            measure.color = new Color(c.r, c.g, c.b, strength);
            text.color = measure.color;
        }
    }

}
