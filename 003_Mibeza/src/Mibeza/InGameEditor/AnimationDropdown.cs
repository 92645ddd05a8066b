/*
 * Fills a TextMeshPro dropdown with the distinct tags of an avatar animation set, narrowed by
 * stance, and reports the chosen tag's text through onSelect. Setting either the stance filter or
 * the animation set rebuilds the options, and Awake rebuilds them too when a set is assigned in
 * the inspector.
 */
using Mibeza.Avatars;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza.InGameEditor
{
    public class AnimationDropdown : MonoBehaviour
    {
        public Stances currentStanceFilter;
        /// <summary>
        /// Assigning Any lists tags from every animation; any other stance lists only animations
        /// whose stance matches it exactly.
        /// </summary>
        public Stances StanceFilter
        {
            get => currentStanceFilter;
            set
            {
                // NoChange is rejected, so the filter keeps its previous value.
                if (value == Stances.NoChange) return;
                currentStanceFilter = value;
                if (animationSet) Populate(animationSet);
            }
        }
        [SerializeField]
        AvatarAnimationSet animationSet;
        TMP_Dropdown dropdown;
        public AvatarAnimationSet AnimationSet
        {
            get => animationSet;
            set
            {
                animationSet = value;
                if (value) Populate(value);
            }
        }

        public UnityEngine.Events.UnityAction<string> onSelect;

        private void Awake()
        {
            dropdown = GetComponent<TMP_Dropdown>();
            if (animationSet) Populate(animationSet);
            // The listener passes the option text, not its index, so callers receive the tag
            // string itself.
            dropdown.onValueChanged.AddListener(delegate {
                onSelect?.Invoke(dropdown.options[dropdown.value].text);
            });
        }


        void Populate(AvatarAnimationSet set)
        {
            var list = new List<string>();
            // Tags are split on commas without trimming, and each tag is added once even when
            // several animations share it.
            foreach (AvatarAnimation a in animationSet.animations)
            {
                foreach (string s in a.tags.Split(','))
                {
                    if (currentStanceFilter == Stances.Any || a.stance == currentStanceFilter)
                        if (!list.Contains(s)) list.Add(s);
                }
            }
            List<TMP_Dropdown.OptionData> options = new List<TMP_Dropdown.OptionData>();
            foreach (string s in list)
            {
                options.Add(new TMP_Dropdown.OptionData(s));
            }
            // Sorting happens after de-duplication, so the options are alphabetical and do not
            // follow the animation set's order.
            options.Sort((x, y) => string.Compare(x.text, y.text));
            dropdown.options = options;
        }
    }
}
