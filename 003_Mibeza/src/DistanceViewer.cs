/*
 * Recomputes, in edit and play mode, the distance between each consecutive pair of the assigned
 * transforms.
 */
using UnityEngine;

[ExecuteInEditMode]
public class DistanceViewer : MonoBehaviour
{

    #region Public

    public Transform[] transforms;
    public Color color;
    [ReadOnly] public float[] distances;

    #endregion

    void Update()
    {
        if (transforms.Length > 1)
        {
            // The array has one slot per transform, but there are only Length-1 pairs. Three
            // transforms, for example, give two distances and a trailing 0.
            distances = new float[transforms.Length];
            for (int i = 0; i < transforms.Length - 1; ++i)
            {
                distances[i] = Vector3.Distance(transforms[i].position, transforms[i + 1].position);
            }
        }
        else
        {
            distances = null;
        }
    }

}
