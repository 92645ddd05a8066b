/*
 * Each frame, moves this object to the main camera's position plus a serialized offset, leaving
 * its own rotation alone.
 */
using UnityEngine;
using Mibeza;
using Mibeza.Utility;

namespace Mibeza.Utility
{
    public class FollowCamera : MonoBehaviour
    {
        [SerializeField] private Vector3 offset = Vector3.zero;

        void Update() 
        {
            // Camera.main is looked up every frame, so a change of main camera is picked up; while
            // there is none, the object stays where it is.
            var cam = Camera.main;
            if (cam != null)
                this.transform.position = cam.transform.position + offset;
        }
    }
}
