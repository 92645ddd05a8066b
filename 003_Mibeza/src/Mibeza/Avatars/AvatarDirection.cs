using UnityEngine;
using Mibeza.Avatars;
using System;
using System.Linq;

using Debug = UnityEngine.Debug;
using Sirenix.OdinInspector;
using UnityEngine.Serialization;
using Mibeza.Utility;
using Mibeza.VR;

namespace Mibeza.Avatars
{
	/// <summary>
	/// Avatar directions target an avatar (the subject) and define the a performance - from playing an animation, executing a glance
	/// and handling an emotion
	/// 
	/// Avatar directions will typically live inside a speech section, 
	/// but they can also be played on their own as requested bt the game script - e.g. change the idle animation or show an emotion
	/// </summary>
	[Serializable]
    public class AvatarDirection
    {
        /// <summary>
        /// used for idle events etc
        /// a default instance of avatar direction that does nothing.
        /// </summary>
        public static AvatarDirection defaultDirection = new AvatarDirection("idle");
        public const string Ahead = "ahead";

        public float timeCode;
        public string subject;
        public string animation;
        [FormerlySerializedAs("target")] public string lookAt;
        public Emotions emotion;
        public Stances stance;
        
        [SerializeField] bool llmGeneratedAnimation;

        public bool attractAvatarsAttention = true;

        public AvatarDirection(string anim)
        {
            animation = anim;
        }

        public AvatarDirection(string subject, string animation, string lookAt, Emotions emotion, Stances stance)
        {
            this.subject = subject;
            this.animation = animation;
            this.attractAvatarsAttention = false;
            this.lookAt = lookAt;
            this.emotion = emotion;
            this.stance = stance;
        }

        /// <summary>
        /// Rebuilds a direction by walking every earlier direction for the same subject in the
        /// section, so a replay started mid-section carries the emotion, stance and gaze last set
        /// before it. Returns null if the direction is not found in the section.
        /// </summary>
        public static AvatarDirection FixUpAvatarDirectionForReplays(ScriptSection section, AvatarDirection direction)
        {
            // Starts from a fresh instance so the walk never mutates the authored direction.
            // Emotion, stance and gaze then keep the last non-default value seen.
            AvatarDirection clonedUpdatedDirection = new AvatarDirection(direction.animation);

            foreach (SpeechPart part in section.parts)
            {
                foreach (AvatarDirection d in part.animations)
                {
                    if (d.subject != direction.subject) continue;
                    
                    clonedUpdatedDirection.timeCode = d.timeCode;
                    clonedUpdatedDirection.subject = d.subject;
                    clonedUpdatedDirection.animation = d.animation;
                    if (d.emotion != Emotions.NoChange) clonedUpdatedDirection.emotion = d.emotion;
                    if (d.stance != Stances.NoChange) clonedUpdatedDirection.stance = d.stance; 
                    // A null lookAt also counts as set here and overwrites the carried value; only
                    // an empty string is skipped.
                    if (d.lookAt != "") clonedUpdatedDirection.lookAt = d.lookAt;
                    // Reference equality: the walk stops at this exact instance, so everything
                    // after it in the section is ignored.
                    if (d == direction)
                    {
                        return clonedUpdatedDirection;
                    }
                }
            }

            Debug.LogError("Could not replay avatar direction");
            return null;
        }

        /// <summary>
        /// Order matters: emotion and stance are applied before the animation starts, then gaze,
        /// then bystanders. skipAnimations suppresses only the clip; emotion, stance and gaze still
        /// apply.
        /// </summary>
        public static void Play(Avatar subject, AvatarDirection direction, float audioLength = 0, bool skipAnimations = false)
        {
	        Avatar lookAt = null;

	        // Placeholder used in some courses to follow user
	        if (direction.lookAt == "fakeuser")
	        {
		        Debug.LogError("Tried to look at fake user fix me!");
		        // This rewrites the shared direction, so later plays of it go straight to the
		        // "user" path.
		        direction.lookAt = "user";
	        }

	        if (!string.IsNullOrEmpty(direction.lookAt))
	        {
		        lookAt = AvatarManager.Instance.GetAvatar(direction.lookAt);
	        }
	        else
	        {
		        lookAt = null;
	        }
	        
	        // update emotion if override. but if llm is controlling it, please update it to whatever was last set by llm.
	        if (!direction.llmGeneratedAnimation)
	        {
	            subject.SetEmotionTo(direction.emotion);
	        }
	        else
	        {
                // Enum.Parse throws if the state is missing or not an Emotions name, so LLM-driven
                // directions need that state set first.
                Emotions currentEmotion = System.Enum.Parse<Emotions>(ScenarioManager.Instance.currentSession.GetState("LLM_GENERATED_FACIAL_EMOTION_STATE"));
                subject.SetEmotionTo(currentEmotion);
	        }
	        
            subject.SetBodyStance(direction.stance);

            if (!string.IsNullOrEmpty(direction.animation) && !skipAnimations)
            {
                subject.Animate(direction.animation);
            }

            // this Avatar is the player/user
            var playerAvatar = AvatarManager.Instance?.GetUserAvatar();

            // Relies on Unity's object bool conversion, so a destroyed avatar counts as absent and
            // falls through to the named gaze targets.
            if (lookAt)
	        {
		        // if this direction asks the avatar to look at the user in VR mode, tell it to look at the user's VR eye target
		        if ((AppSettings.Features.VR && lookAt.embodiedByUser) || lookAt == playerAvatar)
		        {
			        subject.LookAt(PlayerRigManager.Instance.ActiveRig.eyeTarget);
		        }
		        else
		        {
			        subject.LookAt(lookAt);
			        // The target only looks back when its eyes are open.
			        if (!lookAt.face.EyesClosed)
				        lookAt.LookAt(subject);
		        }
	        }
	        else if (!string.IsNullOrEmpty(direction.lookAt))
	        {
		        // "ahead" is checked before the gaze-target search, so a gaze target with that id
		        // is never reached.
		        if (direction.lookAt == Ahead)
		        {
			        subject.LookAt((Transform)null); //look straight ahead.
		        }
		        else
		        {
			        var target = BSGazeTarget.gazeTargets.Find(x => x.id == direction.lookAt);
			        if (target)
			        {
				        subject.LookAt(target.transform);
			        }
			        else if (direction.lookAt.ToLower() == "user")
			        {
				        subject.LookAt(PlayerRigManager.Instance.ActiveRig.eyeTarget);
			        }
		        }
	        }

	        if (direction.attractAvatarsAttention)
	        {
		        var avatars = AvatarManager.Instance.GetActiveAvatars();

		        foreach (var avatar in avatars)
		        {
			        // Bystanders only turn to the speaker when there is audio, and never the
			        // speaker or its gaze target.
			        if (audioLength > 0 && avatar != lookAt && avatar != subject)
			        {
				        avatar.LookAt(subject);
			        }
		        }
	        }
        }
	}
}
