/*
 * Lists every Stances enum name in a dropdown. A selection first narrows a linked
 * AnimationDropdown to that stance, if one is set, and then reports the value through onSelect.
 * Populate also reruns when a ScriptAnimEditor or AvatarAnimationPreview raises OnReload.
 */
using System.Collections.Generic;
using Mibeza.Avatars;
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace Mibeza.InGameEditor
{
    public class StanceDropdown : MonoBehaviour
    {
        private TMP_Dropdown dropdown;
        private ScriptAnimEditor editor;
        private AvatarAnimationPreview avatarAnimationPreview;

        public UnityAction<Stances> onSelect;

        public AnimationDropdown linkedAnimationDropdown;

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
                // The animation filter is set before onSelect fires.
                if (linkedAnimationDropdown)
                {
                    // The index-to-Stances cast assumes the enum values run 0, 1, 2 and so on,
                    // matching the value-ordered names that Enum.GetNames returns.
                    linkedAnimationDropdown.StanceFilter = (Stances)dropdown.value;
                }

                onSelect?.Invoke((Stances)dropdown.value);
            });
        }

        void Populate()
        {
            List<string> entries = new();
            foreach (var emotion in System.Enum.GetNames(typeof(Stances)))
            {
                entries.Add(emotion);
            }

            List<TMP_Dropdown.OptionData> options = new();
            foreach (string entry in entries)
            {
                options.Add(new(entry));
            }

            dropdown.options = options;
        }
    }
}
