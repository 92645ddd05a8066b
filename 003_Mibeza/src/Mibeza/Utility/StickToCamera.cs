/*
 * Keeps this object trailing the main camera. Awake snaps it to the camera's pose, and each Update
 * moves it a fixed fraction of the remaining distance and rotation toward the camera. Outside VR,
 * the target position is raised by PC_OFFSET.
 */
using UnityEngine;

namespace Mibeza.Utility
{
    public class StickToCamera : MonoBehaviour
    {
        public float followPositionSpeed = 0.1f;
        public float followRotationSpeed = 0.1f;
        [ReadOnly]
        public GameObject followObj;
        
        private Vector3 followPosition;

        private const float PC_OFFSET = 0.05f;
        private void Awake()
        {
            // Camera.main must exist when Awake runs, because followObj is read every frame
            // afterwards.
            followObj = Camera.main.gameObject;
            transform.position = followObj.transform.position;
            transform.rotation = followObj.transform.rotation;
        }

        private void Update()
        {
            if (!AppSettings.Features.VR)
            {
                followPosition = new Vector3(followObj.transform.position.x,
                    followObj.transform.position.y + PC_OFFSET,
                    followObj.transform.position.z);
            }
            else
            {
                followPosition = followObj.transform.position;
            }
            
            // Lerp with 0.1 each frame: from 1 m away the gap becomes 0.9 m, then 0.81 m, so the
            // follow speed depends on frame rate.
            transform.position = Vector3.Lerp(transform.position, followPosition, followPositionSpeed);
            transform.rotation = Quaternion.Lerp(transform.rotation, followObj.transform.rotation, followRotationSpeed);
        }
    }
}
