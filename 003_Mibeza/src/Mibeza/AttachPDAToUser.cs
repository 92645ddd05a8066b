/*
 * Moves the PDA device from its scene holder onto this object and back again. AttachPDA finds the
 * object named PDAHolder, takes the PDAVR on its first child, reparents it here, enables it, links
 * it to the VRHandSimple above this object and applies the stored local pose. DetachPDA returns
 * the device to that holder. Both calls do nothing unless VR features are on and the app isn't
 * hard paused, and pdaAttached makes them alternate.
 */
using Mibeza.VR;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// To be added under PDAHolder
    /// </summary>
    public class AttachPDAToUser : MonoBehaviour
    {
        /// <summary>
        /// Pose in this object's space, written after reparenting because SetParent with false
        /// keeps the device's old local values.
        /// </summary>
        private Vector3 localPosition = new Vector3(0.122345403f, -0.0635705814f, -0.0621938892f);
        private Quaternion localRotation = new Quaternion(0.289858043f, -0.566621482f, -0.400427759f, 0.659226775f);

        private PDAVR pdaDevice;
        /// <summary>
        /// Remembered by AttachPDA so DetachPDA can return the device to the same holder.
        /// </summary>
        private Transform pdaDeviceSceneHolder;
        private bool pdaAttached;

        public void AttachPDA()
        {
            if (!(AppSettings.Features.VR && !AppSettings.HardPaused) || pdaAttached)
            {
                return;
            }
            
            // If no active object is named PDAHolder, Find returns null and this line throws
            // before pdaAttached is set.
            pdaDeviceSceneHolder = GameObject.Find("PDAHolder").transform;
            pdaDevice = pdaDeviceSceneHolder.GetChild(0).gameObject.GetComponent<PDAVR>();
            pdaDevice.transform.SetParent(transform, false);
            pdaDevice.gameObject.SetActive(true);
            pdaAttached = true;
            pdaDevice.vrHand = GetComponentInParent<VRHandSimple>(); //PDAVR grips onto the hand defined in this script
            pdaDevice.transform.localPosition = localPosition;
            pdaDevice.transform.localRotation = localRotation;
        }
        
        public void DetachPDA(bool keepEnabled = false)
        {
            if (!(AppSettings.Features.VR && !AppSettings.HardPaused) || !pdaAttached)
            {
                return;
            }
            
            // With keepEnabled false the device is hidden as it goes back to the holder.
            pdaDevice.gameObject.SetActive(keepEnabled);
            pdaDevice.transform.SetParent(pdaDeviceSceneHolder, false);
            pdaAttached = false;
        }
    }
}
