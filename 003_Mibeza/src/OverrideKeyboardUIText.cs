/*
 * Each time this is enabled, it replaces the scene's KeyboardUI text with the config value stored
 * under configKey, if a keyboard exists.
 */
using Mibeza;
using Mibeza.UI;
using UnityEngine;

public class OverrideKeyboardUIText : MonoBehaviour
{
    [SerializeField] private string configKey;
    void OnEnable()
    {
        KeyboardUI keyboard = FindObjectOfType<KeyboardUI>();
        if (keyboard != null)
        {
            string name = ConfigManager.Get(configKey);
            keyboard.OverrideText(name);
        }
    }
}
