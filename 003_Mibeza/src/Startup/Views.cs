using Mibeza.UI;
using Mibeza.Utility;
using TMPro;
using UnityEditor.Events;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Mibeza.Startup
{
    /// <summary>
    /// The small pieces that the scene and its prefabs are made of, in their plainest form: every
    /// view object has a RectTransform, a button has a text child for its label and a BSButton, a
    /// dialog has the Title, Description and Button1..3 children that DialogUI looks up.
    /// </summary>
    public static class Views
    {
        /// <summary>
        /// Sets a serialized field by name, as the scene or prefab file would.
        /// </summary>
        public static void Set(object target, string field, object value)
        {
            EngineLoop.SetSerializedField(target, field, value);
        }

        public static GameObject Object(string name, Transform parent, bool active = true)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            go.SetActive(active);
            if (parent)
                go.transform.SetParent(parent, false);
            return go;
        }

        public static GameObject Prefab(string name)
        {
            var go = EngineLoop.NewPrefab(name);
            go.AddComponent<RectTransform>();
            return go;
        }

        public static T Add<T>(Transform parent, string name, bool active = true) where T : Component
        {
            return Object(name, parent, active).AddComponent<T>();
        }

        public static TextMeshProUGUI Text(Transform parent, string name, string text = "")
        {
            var label = Add<TextMeshProUGUI>(parent, name);
            label.text = text;
            return label;
        }

        /// <summary>
        /// A button; onClick, a method of an object of the scene or prefab, is wired as a
        /// persistent listener, as the prefab file holds it.
        /// </summary>
        public static Button Button(Transform parent, string name, string label, UnityAction onClick = null)
        {
            var button = Button(parent, name, label);
            if (onClick != null)
                UnityEventTools.AddPersistentListener(button.onClick, onClick);
            return button;
        }

        public static Button Button(Transform parent, string name, string label, UnityAction<int> onClick, int argument)
        {
            var button = Button(parent, name, label);
            UnityEventTools.AddIntPersistentListener(button.onClick, onClick, argument);
            return button;
        }

        public static Button Button(Transform parent, string name, string label, UnityAction<string> onClick, string argument)
        {
            var button = Button(parent, name, label);
            UnityEventTools.AddStringPersistentListener(button.onClick, onClick, argument);
            return button;
        }

        static Button Button(Transform parent, string name, string label)
        {
            var go = Object(name, parent);
            go.AddComponent<Image>();
            var button = go.AddComponent<Button>();
            Text(go.transform, "Text", label);
            go.AddComponent<BSButton>();
            return button;
        }

        public static CanvasGroup Panel(Transform parent, string name, bool active = true)
        {
            return Add<CanvasGroup>(parent, name, active);
        }

        /// <summary>
        /// A DialogUI with its title, description and three buttons, each wired to
        /// ButtonClicked(index) as the prefab's persistent listeners are.
        /// </summary>
        public static T Dialog<T>(Transform parent, string name, int buttons = 3) where T : DialogUI
        {
            var go = Object(name, parent);
            go.AddComponent<CanvasGroup>();
            var dialog = go.AddComponent<T>();
            Text(go.transform, "Title");
            Text(go.transform, "Description");
            for (int i = 0; i < buttons; i++)
                Button(go.transform, "Button" + (i + 1), "", dialog.ButtonClicked, i);
            return dialog;
        }

        /// <summary>
        /// The prefab's own texts of a dialog that its code shows without populating it.
        /// </summary>
        public static void Texts(Transform dialog, string titleTerm, string descriptionTerm, params string[] buttonTerms)
        {
            dialog.Find("Title").GetComponent<TextMeshProUGUI>().text = Localisation.GetText(titleTerm);
            dialog.Find("Description").GetComponent<TextMeshProUGUI>().text = Localisation.GetText(descriptionTerm);
            for (int i = 0; i < buttonTerms.Length; i++)
                dialog.Find("Button" + (i + 1)).GetComponentInChildren<TextMeshProUGUI>(true).text = Localisation.GetText(buttonTerms[i]);
        }

        public static DialogUI Dialog(Transform parent, string name, int buttons = 3)
        {
            return Dialog<DialogUI>(parent, name, buttons);
        }
    }
}
