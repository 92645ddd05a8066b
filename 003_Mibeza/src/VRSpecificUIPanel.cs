/*
 * In VR builds, shows only the panel objects that belong to the current controller type. Each list
 * entry pairs a type with an object.
 */
using System.Collections.Generic;
using Mibeza;
using Mibeza.Utility;
using UnityEngine;

public class VRSpecificUIPanel : MonoBehaviour
{
    [System.Serializable]
    public struct VRUIClass
    {
        public ControllerType controllerType;
        public GameObject controllerObject;
    }

    public List<VRUIClass> vrUIList = new List<VRUIClass>();

    void Awake()
    {
        // With VR off, the loop is skipped and every object keeps its scene state.
        if( !AppSettings.Features.VR ) return; 

        foreach( var vrUI in vrUIList )
        {
            var controllerType = BSInput.Current.GetControllerType();
            // Each non-matching entry is deactivated. Duplicate matching entries are all shown.
            vrUI.controllerObject.SetActive( vrUI.controllerType == controllerType );
        }
    }
}
