/*
 * Fills a TextMeshPro dropdown with avatar names and reports the chosen name through onSelect.
 * Names come from AvatarManager's active avatars when that manager exists, and otherwise from
 * AvatarAnimationPreview's scene list. Populate reruns whenever a ScriptAnimEditor or the preview
 * raises OnReload. When a linked AnimationDropdown is set, a selection also switches it to that
 * avatar's animation set before onSelect fires.
 */
using TMPro;
using Mibeza.Utility;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using Mibeza.Avatars;
using Avatar = Mibeza.Avatars.Avatar;

namespace Mibeza.InGameEditor
{
    public class AvatarDropdown : MonoBehaviour
    {
        [FormerlySerializedAs("includeBSTargets")]
        public bool useValidAvatarTargets = false;

        private TMP_Dropdown dropdown;
        private AvatarManager avatarManager;
        private ScriptAnimEditor editor;
        private AvatarAnimationPreview avatarAnimationPreview;

        public UnityAction<string> onSelect;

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
            avatarManager = Singleton<AvatarManager>.Instance;

            Populate();

            // On change, update linked dropdowns
            dropdown.onValueChanged.AddListener(delegate (int a)
            {
                if (linkedAnimationDropdown && editor)
                {
                    var avatar = avatarManager.GetAvatar(dropdown.options[dropdown.value].text, errorOnNotFound: false);
                    linkedAnimationDropdown.AnimationSet = avatar.animationSet;
                }

                if(linkedAnimationDropdown && avatarAnimationPreview)
                {
                    // Treats the option index as an index into the preview's list. This holds only
                    // when the options list those avatars in the same order, with no blank or gaze
                    // target entries.
                    linkedAnimationDropdown.AnimationSet = avatarAnimationPreview.availableAvatarsInScene[dropdown.value].animationSet;
                }                

                onSelect?.Invoke(dropdown.options[dropdown.value].text);
            });
        }

        void Populate()
        {
            // Returns when neither source of avatars is available yet, leaving the existing
            // options unchanged.
            if(!avatarManager && (!avatarAnimationPreview || avatarAnimationPreview.availableAvatarsInScene == null))
            {
                return;
            }

            Avatar[] avatars;
            if(avatarManager)
            {
                // AvatarManager takes precedence, and the preview list is used only when no
                // manager exists.
                avatars = avatarManager.GetActiveAvatars(true);
            }   
            else
            {
                avatars = avatarAnimationPreview.availableAvatarsInScene.ToArray();
            }
            

            List<string> entries = new();
            if (useValidAvatarTargets)
            {
                entries.Add("");
            }

            foreach (var avatar in avatars)
            {
                // Names are lowercased, so the selected text can differ in case from the avatar's
                // GameObject name.
                entries.Add(avatar.name.ToLower());
            }

            if (useValidAvatarTargets && BSGazeTarget.gazeTargets != null)
            {
                foreach (BSGazeTarget gazeTarget in BSGazeTarget.gazeTargets)
                {
                    // Every gaze target except the one with ID "eyes" is offered.
                    if (gazeTarget.id != "eyes")
                    {
                        entries.Add(gazeTarget.id);
                    }
                }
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
