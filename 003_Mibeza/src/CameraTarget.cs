/*
 * Marks a scene point, by ID, that POV camera directions can aim at.
 */
using UnityEngine;

public class CameraTarget : MonoBehaviour
{
    public string cameraTargetID;

    [HideInInspector] public Vector3 targetPosition { get { return transform.position; } }
}
