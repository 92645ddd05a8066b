using System;
using System.Collections;
using System.Collections.Generic;
using Animancer;
using Mibeza.Utility;
using UnityEngine;
using DG.Tweening;
using RootMotion.FinalIK;

namespace Mibeza.Avatars
{
    /// <summary>
    /// Drives one avatar's body animation, look-at IK and face; idles in its default stance and
    /// plays a random default-stance clip every 15 to 40 seconds.
    /// </summary>
    public class LODAvatar : ScriptTarget
    {
        private const string TAG_IDLE = "idle";

        [SerializeField] private AvatarAnimationSet animationSet;
        [SerializeField] private LookAtIK lookAtIK;
        [SerializeField] private Face face;
        [HideInInspector] public Stances currentStance = Stances.Neutral;

        private const int BASE_LAYER = 0;
        private const float ANIMATION_TRANSITION_TIME = 0.5f;

        private AnimancerComponent animancer;
        private AvatarSeat currentSeat;
        private Transform root;
        private Transform pelvis;

        private Stances defaultStance = Stances.Neutral;
        private Emotions defaultEmotion = Emotions.Neutral;

        private float timer;
        private float timerInterval;

        private void Awake()
        {
            lookAtIK = GetComponent<LookAtIK>();

            RandomiseTimerInterval();
        }

        private void RandomiseTimerInterval()
        {
            // Picked once in Awake, so every avatar keeps the same interval for its lifetime; the
            // spread keeps avatars from fidgeting in sync.
            timerInterval = UnityEngine.Random.Range(15f, 40f);
        }

        public override void SetCommand(string animationCommand)
        {
            Animate(animationCommand);
        }

        /// <summary>
        /// Seat may be null; the lookups still run but nothing is animated and an error is logged.
        /// </summary>
        public void PlaceInSeat(AvatarSeat seat)
        {
            //find the animancer if not already there
            if (!animancer)
            {
                animancer = GetComponentInChildren<AnimancerComponent>();
            }

            //un-occupy any existing seat this avatar was in
            if (currentSeat != seat && currentSeat != null) 
                currentSeat.Occupied = false;

            //update the current seat
            currentSeat = seat;

            //if there's no root transform set, find the 'root' in the existing transform graph
            if (!root)
                root = Scenegraph.FindInChildren(transform, "root");

            //if there's no pelvis transform set, find the 'pelvis' in the existing transform graph
            if (!pelvis)
                pelvis = Scenegraph.FindInChildren(transform, "pelvis");

            //if the given seat is not null
            if (seat != null)
            {
                //fix to the seat we're sitting on
                FixToSeatUsingAnimation();
            } else 
                Debug.LogError($"Tried to place {this.gameObject.name} in none existant seat{(seat ? seat.name : "null")}");
        }

        /// <summary>
        /// Changes the look at transform.
        /// </summary>
        /// <param name="lookAtTransform">Look at transform.</param>
        public void SetLookAt(Transform lookAtTransform)
        {
            //if the lookAtTransfrom is not null, look at the transform
            if (lookAtTransform != null)
            {
                lookAtIK.solver.target = lookAtTransform;
                lookAtIK.solver.SetLookAtWeight(1.0f);
            }
            // unset the target
            else
            {
                lookAtIK.solver.SetLookAtWeight(0.0f);
            }
        }

        /// <summary>
        /// Standing seats keep the avatar at the world origin and only copy rotation; seated ones
        /// copy both position and rotation. Starting idle at a random time stops seated avatars
        /// moving in step.
        /// </summary>
        private void FixToSeatUsingAnimation()
        {
            if (currentSeat.standingSeat)
            {
                transform.rotation = currentSeat.transform.rotation;
                transform.position = Vector3.zero;

                // The standing idle is looked up under the Stand_Neutral stance, so a set without
                // that entry leaves the avatar unanimated.
                AvatarAnimation standingIdle = animationSet.FindAnimation(TAG_IDLE, Stances.Stand_Neutral);
                if (standingIdle != null)
                    Animate(standingIdle, true);
            }
            else
            {
                transform.position = currentSeat.transform.position;
                transform.rotation = currentSeat.transform.rotation;

                Animate(animationSet.FindAnimation(TAG_IDLE, Stances.Neutral), true);
            }
        }

        public void SetEmotionTo(Emotions emotion)
        {
            if (!face) 
                face = GetComponent<Face>();

            face?.SetEmotion(emotion);
        }

        /// <summary>
        /// An unknown name or stance falls back to the default-stance idle; if that is also missing
        /// nothing plays. A delay of exactly zero plays at once, any other value waits in a
        /// coroutine.
        /// </summary>
        public void Animate(string animation, Stances stance = Stances.Neutral, float speed = 1, float delay = 0)
        {
            AvatarAnimation animationToPlay = animationSet.FindAnimation(animation, stance);

            if (animationToPlay == null)
                animationToPlay = animationSet.FindAnimation(TAG_IDLE, defaultStance);

            if (animationToPlay != null && delay == 0)
                Animate(animationToPlay, animationToPlay.idle, speed);
            else if (animationToPlay != null)
                StartCoroutine(DelayAnimate(delay, animationToPlay, speed));
        }

        /// <summary>
        /// Replaying the clip already on the base layer just resumes it, so speed, stance and start
        /// time stay as they were.
        /// </summary>
        private void Animate(AvatarAnimation animation, bool randomiseStartTime, float speed = 1)
        {
            animancer.enabled = true;
            AnimancerState state;

            //if the animation clip is already playing
            if (animancer.IsPlayingClip(animation.clip))
            {
                //get the animation state on base layer as current state
                state = animancer.Layers[BASE_LAYER].CurrentState;
                //and set the animation to play
                state.IsPlaying = true;
            }
            //if the given animation clip is not already palying
            else
            {
                //get the animation state on base layer by playing the animation clip with the transision time
                state = animancer.Play(animation.clip, ANIMATION_TRANSITION_TIME);
                //set the state animation playing speed
                state.Speed = speed;

                // Leaving the default stance pauses the idle timer in Update until the clip ends
                // and OnAnimationEnd restores the default stance.
                currentStance = animation.stance;

                //randomise the start time of the animation
                if (randomiseStartTime)
                    state.Time = UnityEngine.Random.Range(0, animation.clip.length);
            }

            // Smoothly transition the IK stength across to the animation requirements over 0.5sec.
            DOTween.To(() => lookAtIK.solver.IKPositionWeight, x => lookAtIK.solver.IKPositionWeight = x,
                animation.IKStrength, ANIMATION_TRANSITION_TIME);

            //set the IK strength level as this will get reset by the external Animancer on change of stance
            lookAtIK.solver.SetLookAtWeight(animation.IKStrength);

            // Looping clips never end, so only one-shot clips hand back to the idle; a looping
            // non-default clip keeps the avatar out of the random idle cycle.
            if (!animation.clip.isLooping)
            {
                //set the method to run when the animation clip finished
                state.Events.OnEnd = OnAnimationEnd;
            }
        }

        /// <summary>
        /// Runs on this component, so disabling or destroying it before the delay ends drops the
        /// animation.
        /// </summary>
        private IEnumerator DelayAnimate(float delay, AvatarAnimation clip, float speed)
        {
            yield return new WaitForSeconds(delay);
            Animate(clip, clip.idle, speed);
        }

        /// <summary>
        /// Handles the animation end.
        /// </summary>
        private void OnAnimationEnd()
        {
            //get the animation for the default stance - neutral, the clip should just be a looping static pose
            AvatarAnimation animation = animationSet.FindAnimation(TAG_IDLE, defaultStance);

            if (animation != null)
            {
                //set the default stance animation
                currentStance = defaultStance;

                // Smoothly transition the IK stength across to the animation requirements over 0.5sec.
                DOTween.To(() => lookAtIK.solver.IKPositionWeight, x => lookAtIK.solver.IKPositionWeight = x,
                    animation.IKStrength, ANIMATION_TRANSITION_TIME);

                //set the current animation playing to the default stance
                animancer.Play(animation.clip, ANIMATION_TRANSITION_TIME);
            }
        }

        /// <summary>
        /// The timer only advances in the default stance and is not reset on leaving it, so time
        /// already counted carries over when the avatar returns.
        /// </summary>
        private void Update()
        {
            //if the current stance is the deault stance
            if (currentStance == defaultStance)
            {
                timer += Time.deltaTime;

                if (timer >= timerInterval)
                {
                    PlayRandomDefaultStanceAnimation();
                    timer = 0;
                }
            }
        }

        private void PlayRandomDefaultStanceAnimation()
        {
            //get a random animation from the animations in the animations set for the default stance
            AvatarAnimation animation = animationSet.FindRandomAnimationOfStance(defaultStance);

            // Plays from the clip start rather than a random time, unlike the seat idle.
            Animate(animation, false);
            SetEmotionTo(defaultEmotion);
        }
    }
}
