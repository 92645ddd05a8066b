/*
 * Reads the session state value named by the serialized key and shows it on the sibling CloudWord
 * with its background enabled, or deactivates this object when the value is empty or whitespace.
 */
using DG.Tweening;
using I2.Loc;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mibeza;
using Newtonsoft.Json;
using Mibeza.Utility;

public class UpdateCloudWord : MonoBehaviour
{
    [SerializeField]
    private string state;

    private CloudWord cloudWord;

    private void Start()
    {
        cloudWord = GetComponent<CloudWord>();

        var text = Singleton<ScenarioManager>.Instance.currentSession.GetState(state);

        if (text.IsNullOrWhitespace())
        {
            gameObject.SetActive(false);
            return;
        }

        cloudWord.SetupWord(text, CloudWord.BGType.enabled);
    }
}
