// Stand-in for the VRKB virtual keyboard plug-in: keeps its text and events; no keys are drawn.
using TMPro;
using UnityEngine;
using UnityEngine.Events;

namespace VRKB
{
    public class KeyboardBehaviour : MonoBehaviour
    {
        public string Text { get; set; } = "";

        // Raised with the typed text.
        public UnityEvent<string> OnConfirm = new UnityEvent<string>();
        public UnityEvent<string> OnCancel = new UnityEvent<string>();
        // Raised with the key's label, the collider that pressed it and whether that collider is the expected one.
        public UnityEvent<string, Collider, bool> OnKeyPress = new UnityEvent<string, Collider, bool>();

        public void SetCharacterValidationType(TMP_InputField.CharacterValidation validation)
        {
        }
    }
}

namespace VRKB.Demo
{
    // Only imported by the program; nothing from it is called.
    public static class DemoNamespace
    {
    }
}
