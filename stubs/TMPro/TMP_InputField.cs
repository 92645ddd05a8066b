// Stand-in for TextMeshPro's TMP_InputField and TMP_Dropdown (TMPro plug-in stand-in): values and their events are real, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable
    {
        public enum CharacterValidation
        {
            None,
            Name = 5,
            EmailAddress = 7
        }

        public class OnChangeEvent : UnityEvent<string>
        {
        }

        public class SelectionEvent : UnityEvent<string>
        {
        }

        public OnChangeEvent onValueChanged { get; set; } = new OnChangeEvent();
        public SelectionEvent onSelect { get; set; } = new SelectionEvent();
        public SelectionEvent onDeselect { get; set; } = new SelectionEvent();

        private string content = "";

        public string text
        {
            get { return content; }
            set
            {
                value = value ?? "";
                if (content != value)
                {
                    content = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Only stored: TextMeshPro filters typed characters by it, but nothing is typed into this
        /// stub.
        /// </summary>
        public CharacterValidation characterValidation { get; set; }
        public int caretPosition { get; set; }
        public int stringPosition { get; set; }
        public bool shouldHideMobileInput { get; set; }
        public bool shouldHideSoftKeyboard { get; set; }

        public override void OnSelect(BaseEventData eventData)
        {
            // Only the event is raised; the TextMeshPro field also activates itself for editing
            // when selected.
            onSelect.Invoke(content);
        }

        public override void OnDeselect(BaseEventData eventData)
        {
            onDeselect.Invoke(content);
        }
    }

    public class TMP_Dropdown : Selectable
    {
        public class OptionData
        {
            public OptionData(string text)
            {
                this.text = text;
            }

            public string text { get; set; }
        }

        public class DropdownEvent : UnityEvent<int>
        {
        }

        public DropdownEvent onValueChanged { get; set; } = new DropdownEvent();
        public List<OptionData> options { get; set; } = new List<OptionData>();

        private int selected;

        public int value
        {
            get { return selected; }
            set
            {
                value = options.Count == 0 ? 0 : System.Math.Clamp(value, 0, options.Count - 1);
                if (selected != value)
                {
                    selected = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }
}
