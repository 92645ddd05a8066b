// Stand-in for UnityEngine's RectTransform and RectTransformUtility (engine stand-in): anchors, pivot and size kept as values, rect worked out from them.
namespace UnityEngine
{
    public class RectTransform : Transform
    {
        public enum Axis
        {
            Horizontal,
            Vertical
        }

        private float z;

        /// <summary>
        /// This is stored apart from the Transform's position. In Unity, setting it moves
        /// localPosition, so in this stub position and InverseTransformPoint do not follow it.
        /// </summary>
        public Vector2 anchoredPosition { get; set; }
        public Vector2 sizeDelta { get; set; }
        public Vector2 anchorMin { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);

        public Vector3 anchoredPosition3D
        {
            get { return new Vector3(anchoredPosition.x, anchoredPosition.y, z); }
            set { anchoredPosition = new Vector2(value.x, value.y); z = value.z; }
        }

        // The size given by the anchors inside the parent's rect.
        private Vector2 AnchorSpan()
        {
            RectTransform p = parent as RectTransform;
            if (p == null)
            {
                return new Vector2(0, 0);
            }
            Rect r = p.rect;
            return new Vector2(r.width * (anchorMax.x - anchorMin.x), r.height * (anchorMax.y - anchorMin.y));
        }

        public Rect rect
        {
            get
            {
                Vector2 span = AnchorSpan();
                float w = span.x + sizeDelta.x;
                float h = span.y + sizeDelta.y;
                return new Rect(-pivot.x * w, -pivot.y * h, w, h);
            }
        }

        public Vector2 offsetMin
        {
            get { return new Vector2(anchoredPosition.x - sizeDelta.x * pivot.x, anchoredPosition.y - sizeDelta.y * pivot.y); }
            set
            {
                Vector2 d = new Vector2(value.x - offsetMin.x, value.y - offsetMin.y);
                sizeDelta = new Vector2(sizeDelta.x - d.x, sizeDelta.y - d.y);
                anchoredPosition = new Vector2(anchoredPosition.x + d.x * (1 - pivot.x), anchoredPosition.y + d.y * (1 - pivot.y));
            }
        }

        public Vector2 offsetMax
        {
            get { return new Vector2(anchoredPosition.x + sizeDelta.x * (1 - pivot.x), anchoredPosition.y + sizeDelta.y * (1 - pivot.y)); }
            set
            {
                Vector2 d = new Vector2(value.x - offsetMax.x, value.y - offsetMax.y);
                sizeDelta = new Vector2(sizeDelta.x + d.x, sizeDelta.y + d.y);
                anchoredPosition = new Vector2(anchoredPosition.x + d.x * pivot.x, anchoredPosition.y + d.y * pivot.y);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 span = AnchorSpan();
            sizeDelta = axis == Axis.Horizontal
                ? new Vector2(size - span.x, sizeDelta.y)
                : new Vector2(sizeDelta.x, size - span.y);
        }
    }

    public static class RectTransformUtility
    {
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint)
        {
            Vector3 p = cam == null ? worldPoint : cam.WorldToScreenPoint(worldPoint);
            return new Vector2(p.x, p.y);
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            // Screen and world space are taken as one (an overlay canvas).
            Vector3 local = rect.InverseTransformPoint(new Vector3(screenPoint.x, screenPoint.y, 0));
            localPoint = new Vector2(local.x, local.y);
            // This always returns true and ignores the camera. Unity projects through a given
            // camera onto the rect's plane and gives false when the ray misses it.
            return true;
        }
    }
}
