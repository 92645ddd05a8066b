using UnityEngine;
using Mibeza.Avatars;

namespace Mibeza
{
    /// <summary>
    /// Seats the avatar in the given seat on Start and can play a tagged animation on demand.
    /// </summary>
    public class AvatarTester : MonoBehaviour
    {
        
        public AvatarSeat seat;
        public Avatars.Avatar avatar;

        public string animationTag;

        public void PlayAnimation()
        {
            // The false argument is passed through to Avatar.Animate as given.
            avatar.Animate(animationTag, false);
        }

        // Start is called before the first frame update
        void Start()
        {
            Place();
        }

        // Update is called once per frame
        void Update()
        {

        }

        void Place()
        {
            avatar.PlaceInSeat(seat);
        }
    }
}
