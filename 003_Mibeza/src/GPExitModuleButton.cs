/*
 * Opens the LeaveModule panel on the first ApplicationUI found in the scene.
 */
using UnityEngine;
using Mibeza;
using TMPro;
using UnityEngine.UI;

public class GPExitModuleButton : MonoBehaviour
{

    public void ExitButtonHandler()
    {
        FindObjectOfType<ApplicationUI>().OpenPanel(ApplicationUI.PanelType.LeaveModule);
    }
}
