using UnityEngine;
using Mibeza;
using Mibeza.Audio;

/// <summary>
/// Used for the congratulations screens at the end of modules. Applies a flourish on awake.
/// </summary>
public class GPCongratulations : MonoBehaviour
{
    private GenericPopupSequence mainSequence;

    void Start()
    {
        mainSequence = GetComponentInParent<GenericPopupSequence>();
        Init();
    }

    #region Private methods

    private void Init()
    {
        // The achievement sound plays once, when the popup starts.
        AudioController.Instance.PlayUI(UISounds.AchievementMajor);
    }

    #endregion
}
