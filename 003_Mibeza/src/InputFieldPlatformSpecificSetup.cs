/*
 * On VR builds, tells the required TMP_InputField to hide the soft keyboard and the mobile input
 * field. Other platforms keep the defaults.
 */
using TMPro;
using UnityEngine;
using Mibeza;

[RequireComponent(typeof(TMP_InputField))]
public class InputFieldPlatformSpecificSetup : MonoBehaviour
{
    void Start()
    {
        if (AppSettings.Features.VR)
        {
            var vrInputField = GetComponent<TMP_InputField>();
            vrInputField.shouldHideSoftKeyboard = true;
            vrInputField.shouldHideMobileInput = true;
        }
    }
}
