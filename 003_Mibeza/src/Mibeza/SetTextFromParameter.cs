/*
 * At start, sets the attached TextMeshPro text to the value stored under parameterKey, falling
 * back to an empty string.
 */
using TMPro;
using UnityEngine;


namespace Mibeza
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class SetTextFromParameter : MonoBehaviour
    {
        [SerializeField]
        private string parameterKey;

        private void Start()
        {
            TextMeshProUGUI tmp = GetComponent<TextMeshProUGUI>();
            tmp.text = Parameters.Get(parameterKey, "");
        }
    }
}
