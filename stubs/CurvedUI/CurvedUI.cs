// Stand-in for the CurvedUI plug-in (curved VR canvases): keeps its settings, draws nothing.
using UnityEngine;
using UnityEngine.UI;

namespace CurvedUI
{
    public static class CurvedUIExtensionMethods
    {
        // Returns the object's component of type T, adding one first if it has none.
        public static T AddComponentIfMissing<T>(this GameObject go) where T : Component
        {
            T component = go.GetComponent<T>();
            return component != null ? component : go.AddComponent<T>();
        }

        public static T AddComponentIfMissing<T>(this Component component) where T : Component
        {
            return component.gameObject.AddComponentIfMissing<T>();
        }
    }

    public class CurvedUISettings : MonoBehaviour
    {
        public int Angle { get; set; } = 90;
        public int Quality { get; set; } = 1;

        public void AddEffectToChildren()
        {
        }

        public void RemoveCurvedUIComponents()
        {
        }
    }

    public class CurvedUIVertexEffect : MonoBehaviour
    {
        public bool CurvingRequired { get; set; }

        public void ModifyMesh(VertexHelper vh)
        {
        }
    }
}

// The program names it without the CurvedUI namespace.
public class CurvedUIInputModule : MonoBehaviour
{
}
