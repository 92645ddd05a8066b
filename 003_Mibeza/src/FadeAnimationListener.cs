/*
 * Deactivates its own GameObject whenever Hidden is called.
 */
using UnityEngine;
using UnityEngine.UI;
using Mibeza;
 
public class FadeAnimationListener : MonoBehaviour
{
	public void Hidden()
    {
        this.gameObject.SetActive(false);
    }
}
