using UnityEngine;
using Mibeza;
using Mibeza.Animation;
using Mibeza.Utility;

public class SkipButton : MonoBehaviour
{
    #region Private

    [SerializeField] bool enabledOutsideEditor;

    #endregion

    /// <summary>
    /// The button ends up visible only when enabledOutsideEditor is set and the current node has a
    /// skip connection.
    /// </summary>
    private void Awake()
    {
        //hide the button at the start
        gameObject.SetActive(false);

        //enable this script and the button if the script is enabled
        if (enabledOutsideEditor)
            gameObject.SetActive(true);

        //Disable the button on start if the current node doesn't specify a skip route
        if (StepSequencer.Instance.currentGraph.current.GetOutputPort("skip").Connection == null)
        {
            gameObject.SetActive(false);
        }
    }

    #region Event Functions

    public void Press_SkipButton()
    {
        // Skip runs 0.3 seconds after the press; Invoke finds the method by name, so renaming Skip
        // breaks it.
        Invoke("Skip", 0.3f);
    }

    #endregion

    #region Public methods

    public void Skip()
    {
        // The playing animation is interrupted before the node is told to skip.
        AnimationManager.Instance.Interrupt();
        StepSequencer.Instance.currentGraph.current.OnSkip();
    }

    #endregion

}
