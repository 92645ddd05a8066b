/*
 * Shows the start-typing step of the free-text flow: SetInstructions and Setup fill in localised
 * text, and a click on the start button sets Completed, which callers poll. Nothing in this class
 * sets Completed back to false.
 */
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Mibeza.Utility;
using DG.Tweening;
using UnityEngine.UI;

namespace Mibeza
{
    public class FreeformTypeInPanelManager : MonoBehaviour
    {
        private bool completed;
        public bool Completed => completed;

        [SerializeField] private Button startTypingButton = default;
        [SerializeField] private TMP_Text startTypingButtonText = default;

        public TextMeshProUGUI instructionText;

        public void SetInstructions(string textID)
        {
            instructionText.text = Localisation.GetText(textID);
        }

        public void Setup()
        {
            startTypingButtonText.text = Localisation.GetText("dialog/voiceAltInput/button/startTyping");
            startTypingButton.onClick.AddListener(() => completed = true);
        }
    }
}
