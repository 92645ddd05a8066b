/*
 * Lists every Emotions enum name in a dropdown and reports the chosen value through onSelect. It
 * repopulates whenever a ScriptAnimEditor or AvatarAnimationPreview in the scene raises OnReload.
 */
using System.Collections.Generic;
using Mibeza.Avatars;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Mibeza.InGameEditor
{
    public class EmotionDropdown : MonoBehaviour
    {
        private TMP_Dropdown dropdown;
        private ScriptAnimEditor editor;
        private AvatarAnimationPreview avatarAnimationPreview;

        public UnityAction<Emotions> onSelect;

        void Start()
        {
            // So that we populate whenever a new node is selected.
            editor = FindObjectOfType<ScriptAnimEditor>();
            if (editor)
            {
                editor.OnReload += Populate;
            }

            avatarAnimationPreview = FindObjectOfType<AvatarAnimationPreview>();
            if (avatarAnimationPreview)
            {
                avatarAnimationPreview.OnReload += Populate;
            }

            dropdown = GetComponent<TMP_Dropdown>();

            Populate();

            dropdown.onValueChanged.AddListener(delegate (int a)
            {
                // Casting the option index straight to Emotions relies on the enum's values
                // running 0, 1, 2 and so on, because Enum.GetNames lists names ordered by value.
                onSelect?.Invoke((Emotions)dropdown.value);
            });
        }

        void Populate()
        {
            List<string> entries = new();
            foreach(var emotion in System.Enum.GetNames(typeof(Emotions)))
            {
                entries.Add(emotion);
            }

            List<TMP_Dropdown.OptionData> options = new();
            foreach (string entry in entries)
            {
                options.Add(new(entry));
            }

            // Options are replaced as a whole on each reload, which yields the same list every
            // time because the enum is fixed.
            dropdown.options = options;
        }
    }
}
