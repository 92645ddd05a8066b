/*
 * On each dominant-hand left mouse press, casts a ray from the main camera through the cursor, up
 * to 10 units, and calls Clicked(false) on a BSButton on the first collider hit.
 */
using UnityEngine;
using Mibeza.Utility;

namespace Mibeza.VR
{
    public class MouseVRInteractor : MonoBehaviour
    {
        private void Start()
        {

        }

        // Update is called once per frame
        private void Update()
        {
            if (BSInput.Current.GetDown(ButtonType.MouseLeft, HandType.Dominant))
            {
                Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);

                if (Physics.Raycast(ray, out RaycastHit hit, 10f))
                {
                    BSButton button = hit.collider.gameObject.GetComponent<BSButton>();
                    if (button)
                    {
                        button.Clicked(false);
                    }
                }
            }
        }
    }
}
