using UnityEngine;

namespace Mibeza.Startup
{
    /// <summary>
    /// The sequence prefabs of speech and the LLM, each with the views that its code looks up or
    /// has serialized.
    /// </summary>
    public static class SpeechPrefabs
    {
        /// <summary>
        /// WaitForSaidPhrase: a dialog with the header and text holders and a skip button.
        /// </summary>
        public static GameObject WaitForSaidPhrase()
        {
            var prefab = LaunchPrefabs.Sequence<WaitForSaidPhraseSequence>("WaitForSaidPhrase");
            var sequence = prefab.GetComponent<WaitForSaidPhraseSequence>();
            var dialog = Views.Dialog(prefab.transform, "Dialog", 0);
            Views.Set(sequence, "dialogUI", dialog);
            sequence.headerHolder = dialog.transform.Find("Title").gameObject;
            sequence.textHolder = dialog.transform.Find("Description").gameObject;
            sequence.skipButton = Views.Button(dialog.transform, "Skip", "", sequence.Press_SkipButton).gameObject;
            return prefab;
        }

        /// <summary>
        /// A popup for GenericPopup nodes: a dialog whose title, text and buttons are the prefab's
        /// own, each button reporting its index.
        /// </summary>
        public static GameObject Popup(string name, string titleTerm, string textTerm, params string[] buttonTerms)
        {
            var prefab = LaunchPrefabs.Sequence<GenericPopupSequence>(name);
            var sequence = prefab.GetComponent<GenericPopupSequence>();
            sequence.dialogUI = Views.Dialog(prefab.transform, "Dialog", buttonTerms.Length);
            Views.Texts(sequence.dialogUI.transform, titleTerm, textTerm, buttonTerms);
            return prefab;
        }
    }
}
