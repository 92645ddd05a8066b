using System.Collections.Generic;
using Mibeza.UI;
using Mibeza.Utility;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza.Startup
{
    /// <summary>
    /// The sequence prefabs of a module's steps, with the views that their code looks up.
    /// </summary>
    public static class StepPrefabs
    {
        public static GameObject Staging()
        {
            return LaunchPrefabs.Sequence<ChangeStagingSequence>("Staging");
        }

        public static GameObject Watch()
        {
            return LaunchPrefabs.Sequence<WatchSequence>("Watch");
        }

        public static GameObject GenericCaptions()
        {
            return LaunchPrefabs.Sequence<GenericCaptionsSequence>("GenericCaptions");
        }

        /// <summary>
        /// A GenericPopup's prefab: a dialog whose title and text the GPTextHandler fills from
        /// "&lt;id&gt;/title" and "&lt;id&gt;/text", and whose buttons the GPButtonSpawner makes, one for each
        /// of the node's buttons, labelled "&lt;id&gt;/&lt;button&gt;".
        /// </summary>
        public static GameObject Popup(string name)
        {
            var prefab = Views.Prefab(name);
            var sequence = prefab.AddComponent<GenericPopupSequence>();
            sequence.dialogUI = Views.Dialog(prefab.transform, "Dialog", 0);
            var dialog = sequence.dialogUI.transform;
            var texts = dialog.gameObject.AddComponent<GPTextHandler>();
            texts.textFields.Add(Field("title", dialog.Find("Title")));
            texts.textFields.Add(Field("text", dialog.Find("Description")));
            Views.Set(texts, "paginatedTextFields", new List<LinkedTextPages>());
            var spawner = dialog.gameObject.AddComponent<GPButtonSpawner>();
            spawner.buttonParent = Views.Object("Buttons", dialog).transform;
            spawner.buttonPrefab = ButtonPrefab("PopupButton");
            return prefab;
        }

        static GPTextHandler.TextFieldClass Field(string suffix, Transform text)
        {
            return new GPTextHandler.TextFieldClass { translationSuffix = suffix, textField = text.GetComponent<TextMeshProUGUI>() };
        }

        /// <summary>
        /// A button prefab for code that spawns buttons: the button with its "Text" label.
        /// </summary>
        public static GameObject ButtonPrefab(string name)
        {
            var prefab = Views.Prefab(name);
            prefab.AddComponent<Image>();
            prefab.AddComponent<Button>();
            Views.Text(prefab.transform, "Text");
            prefab.AddComponent<BSButton>();
            return prefab;
        }
    }
}
