/*
 * Keeps the object facing the main camera and, with an anchor, places it distance units beyond the
 * anchor on the line from the camera.
 */
using UnityEngine;

public class FaceCamera : MonoBehaviour {
    public Transform anchor;
    public float distance;
    
    private Transform camera;

    void Start()
    {
      camera = Camera.main?.transform;
    }

    void Update()
    {
      if (!camera) return;
      
      //offset
      if (anchor) {
          var center = anchor.position;
          // E.g. camera at origin, anchor at (0,0,2), distance 1: the object goes to (0,0,3).
          transform.position = center + (center - camera.position).normalized * distance;
      }
      
      //orient
      transform?.LookAt(camera.position);
    }
}
