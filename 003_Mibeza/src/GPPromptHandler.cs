/*
 * Closes a prompt popup on the first press: the dominant-hand trigger in VR, or a left mouse click
 * otherwise. It hides the parent sequence's dialog and then reports "exit" to the sequence's node
 * owner.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mibeza;
using TMPro;
using UnityEngine.UI;
using Mibeza.Utility;

public class GPPromptHandler : MonoBehaviour
{
    private Mibeza.GenericPopupSequence mainSequence;
    private bool exitCalled = false;
    void Start()
    {
        mainSequence = GetComponentInParent<Mibeza.GenericPopupSequence>();
    }

    void Update()
    {
        if (AppSettings.Features.VR)
        {
            if (BSInput.Current.GetDown(ButtonType.Trigger, HandType.Dominant))
            {
                ExitTriggered();
            }
        }
        else
        {
            if (BSInput.Current.GetDown(ButtonType.MouseLeft, HandType.Dominant))
            {
                ExitTriggered();
            }
        }
    }

    void ExitTriggered()
    {
        // exitCalled lets only the first press start the hide, so presses made while the dialog is
        // hiding do not exit twice.
        if(exitCalled)
        {
            return;
        }
        exitCalled = true;
        StartCoroutine(HideAndExitCR());
    }

    IEnumerator HideAndExitCR()
    {
        yield return mainSequence.dialogUI.HideCR();
        mainSequence.nodeOwner.OnExit("exit");
    }

}
