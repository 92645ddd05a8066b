/*
 * Opens hyperlinks embedded in the attached TextMeshPro text. On a pointer click it finds which
 * link tag lies under the mouse, as seen by the active player rig's camera, then logs the link ID
 * and opens that ID as a URL.
 */
using Mibeza.Utility;
using Mibeza.VR;
using CurvedUI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Mibeza.UI;
using TMPro;

//Add this file to the text you want to make hyperlinked
[RequireComponent(typeof(TextMeshProUGUI))]
public class OpenHyperlinks : MonoBehaviour, IPointerClickHandler
{
    private TextMeshProUGUI textMeshProUGUI;
    private PopupUI popupUI;

    public void Start()
    {
        textMeshProUGUI = GetComponent<TextMeshProUGUI>();
    }
    public void OnPointerClick(PointerEventData eventData)
    { 
        Camera currentCamera = Singleton<PlayerRigManager>.Instance.ActiveRig.camera;
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(textMeshProUGUI,Input.mousePosition,currentCamera);
        // FindIntersectingLink returns -1 when no link is under the pointer.
        if(linkIndex != -1)
        {
            TMP_LinkInfo linkInfo = textMeshProUGUI.textInfo.linkInfo[linkIndex];
            BSLogger.Log("Clicked link: " + linkInfo.GetLinkID(), BSLogger.LogClassification.Info);
            Application.OpenURL(linkInfo.GetLinkID());
        }
    }
}
