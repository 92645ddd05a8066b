using Mibeza;
using Mibeza.UI;
using Mibeza.Utility;
using Mibeza.VR;
using CurvedUI;
using UnityEngine;

public class BillboardTransform : MonoBehaviour
{
    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // Runs every frame so the object keeps facing the active rig's eye target as the user
        // moves.
        PositionHelper.UIBillboard(transform, PlayerRigManager.Instance.ActiveRig.eyeTarget);
    }
}
