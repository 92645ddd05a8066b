/*
 * Marks a point in the scene that gaze can rest on, and times how long it is looked at. Each
 * instance adds itself to the shared static gazeTargets list in Awake and removes itself in
 * OnDestroy, so other code can scan every live target. Update grows gazeTimer only while RayOver,
 * which is set from outside, and the global timersEnabled flag are both true.
 */
using Mibeza.Avatars;
using System.Collections.Generic;
using UnityEngine;
using Avatar = Mibeza.Avatars.Avatar;

namespace Mibeza
{
public class BSGazeTarget : MonoBehaviour
{
    static public List<BSGazeTarget> gazeTargets;
    static public bool timersEnabled=false;
    public string id = "eyes";
    [ReadOnly]
    public float gazeTimer = 0;

    float minSize = 0.07f;
    public float maxSize = 0.26f;

    public bool RayOver { get; set; }
    public string FullPath
    {
        get
        {
            // With a parent Avatar named "Bot" and id "eyes", this gives "Bot_eyes"; with no
            // parent Avatar it gives just the id.
            Avatar av = GetComponentInParent<Avatar>();

            if (!av)
                return id;
            else
                return av.name + "_" + id;
        }
    }

    public Vector3 Position
    {
        get { return transform.position; }
    }
    public float Size { get { return AppSettings.Features.EyeTracking ? minSize : maxSize; } }

    public void ResetTimers()
    {
        gazeTimer = 0;
    }

    private void Awake()
    {
        if (gazeTargets == null)
            gazeTargets = new List<BSGazeTarget>();

        gazeTargets.Add(this);
    }

    private void OnDestroy()
    {
        if (gazeTargets != null)
            gazeTargets.Remove(this);
    }

    public bool IsVisibleFromCamera(Camera camera)
    {
        // Size is 0.07 when eye tracking is on and maxSize otherwise, so with the default maxSize
        // of 0.26 this tests a cube 0.26 units on each side, centred on the target, against the
        // camera frustum.
        Bounds b = new Bounds(transform.position, Vector3.one * Size);
        return GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(camera), b);
    }

    public void Update()
    {
        if (RayOver && timersEnabled)
            gazeTimer += Time.deltaTime;
    }
    public void SetMaxSize(float size)
    {
        maxSize = size;
    }
}
}
