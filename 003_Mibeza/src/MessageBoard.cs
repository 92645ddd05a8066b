/*
 * Swaps a TextMeshPro label to a fixed message when the animation manager reports a speech part
 * whose ID equals the configured one.
 */
using UnityEngine;
using TMPro;
using Mibeza.Animation;
using Mibeza.Utility;

public class MessageBoard : MonoBehaviour
{
    [TooltipAttribute("Script ID as to when to change the message board")]
    [SerializeField] private string id = default;
    [SerializeField] private string newMessage = default;
    [SerializeField] private TextMeshProUGUI text = default;

    /// <summary>
    /// Subscribed only while enabled, so a matching speech change that happens while disabled is
    /// missed and the text stays as it was.
    /// </summary>
    private void OnEnable()
    {
        Singleton<AnimationManager>.Instance.OnSpeechPartChange += OnSpeechChange;
    }

    private void OnDisable()
    {
        Singleton<AnimationManager>.Instance.OnSpeechPartChange -= OnSpeechChange;
    }

    public void OnSpeechChange(string _id)
    {
        if (_id == id)
        {
            text.text = newMessage;
        }
    }
}
