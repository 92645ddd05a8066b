/*
 * Hides the target in Start, then turns it back on after the given delay in seconds via a
 * coroutine.
 */
using UnityEngine;

namespace Mibeza
{
    public class DelayedActivation : MonoBehaviour
    {
        [SerializeField] GameObject target;
        [SerializeField] float delay;
        void Start()
        {
            target.SetActive(false);
            StartCoroutine(ActivationCoroutine());
        }

        System.Collections.IEnumerator ActivationCoroutine()
        {
            yield return new WaitForSeconds(delay);
            target.SetActive(true);
        }
    }
}
