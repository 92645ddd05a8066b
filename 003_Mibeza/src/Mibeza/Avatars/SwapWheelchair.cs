/*
 * Swaps between two chair objects so that only one of them is active after each call.
 */
using UnityEngine;

namespace Mibeza.Avatars
{
    public class SwapWheelchair : MonoBehaviour
    {
        [SerializeField] private GameObject defaultChair;
        [SerializeField] private GameObject wheelchair;

        public void SwapChairForWheelchair()
        {
            defaultChair.SetActive(false);
            wheelchair.SetActive(true);
        }

        public void SwapWheelchairForChair()
        {
            defaultChair.SetActive(true);
            wheelchair.SetActive(false);
        }
    }
}
