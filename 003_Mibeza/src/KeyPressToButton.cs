/*
 * Requires a Button on the same object and stores a serialized KeyCode. Update does no work.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class KeyPressToButton : MonoBehaviour
{
    [SerializeField]
    private KeyCode keyCode;

    private void Update()
    {
    }
}
