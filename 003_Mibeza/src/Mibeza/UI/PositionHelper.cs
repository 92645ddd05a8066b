using UnityEngine;

namespace Mibeza.UI
{
    /// <summary>
    /// Helpers for placing UI relative to a user and turning it to face them.
    /// </summary>
    public static class PositionHelper
    {
        public static float UIDistance => 0.5f;

        public static Vector3 BelowOffset => Vector3.down * 0.3f;

        /// <summary>
        /// Places the provided UI transform between the two given users 
        /// </summary>
        /// <param name="t">The UI transform to place.</param>
        /// <param name="from">The transform of the point to place the UI at.</param>
        /// <param name="to">The object the UI should be pointing at.</param>
        public static void Between(Transform t, Transform from, Transform to, bool billboard = true)
        {
            Vector3 direction = (to.position - from.position);

            // Flattening the direction keeps the panel at the source's height; if both points
            // share x and z the normalized vector is zero and the panel lands on from.
            direction.y = 0.0f;
            t.position = from.position + direction.normalized * UIDistance;

            if (billboard)
            {
                UIBillboard(t, from);
            }
        }

        public static void BetweenAndBelow(Transform t, Transform from, Transform to, bool billboard = true)
        {
            var direction = to.position - from.position;

            direction.y = 0.0f;

            t.position = from.position + direction.normalized * UIDistance + BelowOffset;

            if (billboard)
            {
                UIBillboard(t, from);
            }
        }

        public static void UIBillboard(Transform source, Transform target)
        {
            // LookAt points the forward axis at the target; the 180° yaw then turns the canvas
            // front, which faces -Z, toward the viewer.
            source.LookAt(target);
            source.Rotate(0, -180, 0);
        }

        public static void UIBillboard(Transform source, Vector3 target)
        {
            source.LookAt(target);
            source.Rotate(0, -180, 0);
        }
    }
}
