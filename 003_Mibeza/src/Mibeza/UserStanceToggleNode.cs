/*
 * Graph node that, when the VR feature is on, starts the UserStanceToggle sequence and passes it
 * the id, translation ID, both seat names and the first-run flag. Without VR, it leaves through
 * its "exit" output at once.
 */
using UnityEngine;
using XNode;

namespace Mibeza
{
    [CreateNodeMenu("Flow/User Stance Toggle")]
    [NodeTint("#8c6b00")]
    public class UserStanceToggleNode : StepNode, IIdentifiable
    {
        public string id;
        public string standingAvatarSeat;
        public string sittingAvatarSeat;
        public string translationID;
        public bool firstTimeRunning;

        private const string SEQUENCE_NAME = "UserStanceToggle";

        /// <summary>
        /// Meets IIdentifiable by exposing the serialized id.
        /// </summary>
        public string ID => this.id;

        /// <summary>
        /// On non-VR builds, base.OnEnter is skipped and no sequence is created.
        /// </summary>
        public override void OnEnter()
        {
            if (AppSettings.Features.VR)
            {
                base.OnEnter();
                UserStanceToggleSequence sequence = this.InstantiateSequenceFromBank<UserStanceToggleSequence>(SEQUENCE_NAME);
                sequence.id = this.id;
                sequence.translationID = this.translationID;
                sequence.sittingAvatarSeat = this.sittingAvatarSeat;
                sequence.standingAvatarSeat = this.standingAvatarSeat;
                sequence.firstTimeRunning = this.firstTimeRunning;
            }
            else
            {
                OnExit("exit");
            }
        }
    }
}
