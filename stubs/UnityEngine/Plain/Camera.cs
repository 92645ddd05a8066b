// Stand-in for UnityEngine's Camera, CameraClearFlags, GeometryUtility, Display, ScreenCapture and QualitySettings (engine stand-in): perspective maths, nothing drawn.
using System;

namespace UnityEngine
{
    public enum CameraClearFlags
    {
        Skybox = 1,
        SolidColor = 2
    }

    public class Camera : Behaviour
    {
        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Camera c in FindObjectsOfType<Camera>())
                {
                    if (c.isActiveAndEnabled && c.CompareTag("MainCamera")) return c;
                }
                return null;
            }
        }

        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float orthographicSize { get; set; } = 5f;
        public bool orthographic { get; set; }
        public Color backgroundColor { get; set; } = new Color(0.192f, 0.302f, 0.475f, 0f);
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public RenderTexture targetTexture { get; set; }

        public int pixelWidth => targetTexture != null ? targetTexture.width : Screen.width;
        public int pixelHeight => targetTexture != null ? targetTexture.height : Screen.height;
        public int scaledPixelWidth => pixelWidth;
        public int scaledPixelHeight => pixelHeight;

        float m_Aspect = -1f;

        public float aspect
        {
            get => m_Aspect > 0f ? m_Aspect : (float)pixelWidth / Math.Max(1, pixelHeight);
            set => m_Aspect = value;
        }

        /// <summary>
        /// Renders nothing, unlike Unity, where this call draws the camera's view into its target
        /// texture or onto the screen at once.
        /// </summary>
        public void Render()
        {
        }

        float TanHalfFov => Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float sx, sy;
            if (orthographic)
            {
                sx = v.x / (orthographicSize * aspect);
                sy = v.y / orthographicSize;
            }
            else
            {
                float d = Math.Abs(v.z) < 1E-06f ? 1E-06f : v.z;
                sx = v.x / (d * TanHalfFov * aspect);
                sy = v.y / (d * TanHalfFov);
            }
            return new Vector3((sx + 1f) * 0.5f * pixelWidth, (sy + 1f) * 0.5f * pixelHeight, v.z);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            float sx = pos.x / pixelWidth * 2f - 1f, sy = pos.y / pixelHeight * 2f - 1f;
            Quaternion rot = transform.rotation;
            if (orthographic)
            {
                Vector3 o = transform.position + rot * new Vector3(sx * orthographicSize * aspect, sy * orthographicSize, nearClipPlane);
                return new Ray(o, rot * Vector3.forward);
            }
            Vector3 dir = rot * new Vector3(sx * TanHalfFov * aspect, sy * TanHalfFov, 1f);
            return new Ray(transform.position + dir * nearClipPlane, dir);
        }
    }

    public static class GeometryUtility
    {
        // Left, right, bottom, top, near, far; normals point inwards.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            // Always builds a perspective frustum from fieldOfView and aspect, even when
            // orthographic is set. Unity derives the planes from the camera's projection, so an
            // orthographic camera gets parallel side planes there.
            Transform t = camera.transform;
            Vector3 p = t.position, f = t.forward, r = t.right, u = t.up;
            float th = Mathf.Tan(camera.fieldOfView * 0.5f * Mathf.Deg2Rad), tw = th * camera.aspect;
            return new[]
            {
                new Plane(Vector3.Cross(u, f + r * -tw), p),
                new Plane(-Vector3.Cross(u, f + r * tw), p),
                new Plane(-Vector3.Cross(r, f + u * -th), p),
                new Plane(Vector3.Cross(r, f + u * th), p),
                new Plane(f, p + f * camera.nearClipPlane),
                new Plane(-f, p + f * camera.farClipPlane)
            };
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal, e = bounds.extents;
                float radius = e.x * Math.Abs(n.x) + e.y * Math.Abs(n.y) + e.z * Math.Abs(n.z);
                if (plane.GetDistanceToPoint(bounds.center) < -radius) return false;
            }
            return true;
        }
    }

    // One display: the main one.
    public class Display
    {
        public static Display[] displays = { new Display() };

        /// <summary>
        /// Does nothing here. In Unity this turns on an additional connected display.
        /// </summary>
        public void Activate()
        {
        }
    }

    // Nothing is rendered, so a screenshot is a blank image of the screen's size.
    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename)
        {
            System.IO.File.WriteAllBytes(filename, new Texture2D(Screen.width, Screen.height).EncodeToPNG());
        }
    }

    public static class QualitySettings
    {
        public static float lodBias { get; set; } = 1f;
    }
}
