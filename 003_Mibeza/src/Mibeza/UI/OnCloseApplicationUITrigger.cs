/*
 * Invokes the serialized UnityEvent each time ApplicationUI.onCloseUI fires, subscribing on enable
 * and unsubscribing on disable so a disabled component receives nothing.
 */
using UnityEngine;
using UnityEngine.Events;
using Mibeza.UI;

namespace Mibeza.UI
{
    /// <summary>
    /// trigger UnityEvents when a UI application closes
    /// </summary>
    public class OnCloseApplicationUITrigger : MonoBehaviour
    {
        [SerializeField] private UnityEvent trigger;

        private void OnEnable()
        {
            ApplicationUI.onCloseUI += Trigger;
        }

        private void Trigger()
        {
            trigger.Invoke();
        }

        private void OnDisable()
        {
            ApplicationUI.onCloseUI -= Trigger;
        }
    }
}
