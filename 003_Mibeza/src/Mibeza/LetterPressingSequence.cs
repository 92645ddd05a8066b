/*
 * Runs a touch warm-up. In VR it spawns one physics ball per letter of the localised HELLO text
 * and has the learner touch the letters in order. Outside VR it plays a raise-hand animation on
 * the user avatar between two pausable waits. CreateLetters builds the balls under ballsHolder.
 * PickOutLettersCR reveals them, then arms only the matching balls for each letter and waits for
 * Touched. Soft pause is off during the run; PostTimelineCR restores it and destroys the balls.
 */
using System.Collections;
using System.Collections.Generic;
using Mibeza.Audio;
using Mibeza.Avatars;
using Mibeza.UI;
using Mibeza.Utility;
using I2.Loc;
using UnityEngine;

namespace Mibeza
{
    public class LetterPressingSequence : Sequence
    {
        public PopupUI waveInstruction;
        public PopupUI ballsInstruction;
        public PopupUI completeInstruction;
        public GameObject font;
        public Transform ballsHolder;
        public Transform mirrorLocation;
        public Material highlightMaterial;
        public Material normalMaterial;
        /// <summary>
        /// Set by Touched through a ball's onHandTouch callback, polled by PickOutLettersCR, and
        /// reset before each letter.
        /// </summary>
        private bool letterTouched = false;
        private string lettersText;
        private AudioController audioController;
        private float spacing = .1f;
        private Vector2 grid = new Vector2(2, 1);
        private float scale = 2.0f;
        public override bool ShouldSkip()
        {
            return UserProfileManager.Instance.skipAvatarSetup;
        }
        public void Awake()
        {
            audioController = AudioController.Instance;
        }
        public void CreateLetters(string text)
        {
            // Shuffling places letters in random holder slots, while the unshuffled lettersText
            // still sets the touch order.
            text = text.Shuffle();

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                int cindex = 0;
                // Finds the first font child whose name starts with the character. If none
                // matches, cindex ends equal to childCount and the letter is skipped, leaving slot
                // i empty. Example: for 'L' with children named H, E, L, cindex becomes 2.
                for (; cindex < font.transform.childCount; cindex++)
                {
                    if (font.transform.GetChild(cindex).gameObject.name[0] == c)
                    {
                        break;
                    }
                }

                if (cindex < font.transform.childCount)
                {
                    GameObject g = Instantiate(font.transform.GetChild(cindex).gameObject);
                    g.name = c.ToString();
                    // Slot i of ballsHolder becomes the parent, so ballsHolder needs at least as
                    // many children as the text has letters, or GetChild throws.
                    g.transform.parent = ballsHolder.GetChild(i);
                    g.transform.localPosition = Vector3.zero;
                    g.transform.localScale = Vector3.one * scale;
                    g.transform.localRotation = Quaternion.identity;
                    MeshCollider collider = g.GetComponent<MeshCollider>();
                    // A Rigidbody that is not kinematic needs a convex MeshCollider. The collider
                    // stays off until PickOutLettersCR enables it after the ball appears.
                    collider.convex = true;
                    collider.enabled = false;
                    Rigidbody rb = g.AddComponent<Rigidbody>();
                    rb.freezeRotation = true;
                    rb.useGravity = false;
                    rb.drag = 0.3f;
                    TouchBall tb = g.AddComponent<TouchBall>();
                    SpringJoint sj = g.AddComponent<SpringJoint>();
                    // The spring ties the ball to its slot's own Rigidbody, so every slot must
                    // carry one; a pushed ball is pulled back toward the slot.
                    sj.connectedBody = ballsHolder.GetChild(i).GetComponent<Rigidbody>();
                    sj.spring = 80.0f; //Force
                    sj.damper = 1.5f;
                    // Balls start inactive and not touch-activated; PickOutLettersCR reveals and
                    // arms them later.
                    g.SetActive(false);
                    tb.activateOnTouch = false;
                }
            }
        }
        protected override IEnumerator TimelineCR()
        {
            AppSettings.SoftPauseAllowed = false;
            if (AppSettings.Features.VR)
            {
                yield return VRTimeline();
            }
            else
            {
                yield return NonVRTimeline();
            }
        }
        protected override IEnumerator PostTimelineCR()
        {
            AppSettings.SoftPauseAllowed = true;

            Scenegraph.DestroyChildren(ballsHolder);
            // The base coroutine is returned, not yielded, so this cleanup runs as soon as the
            // method is called rather than when the result is iterated.
            return base.PostTimelineCR();
        }
        protected IEnumerator VRTimeline()
        {
            // Load current language
            this.lettersText = Localisation.GetText("HELLO");
            this.CreateLetters(this.lettersText);

            yield return this.PickOutLettersCR();
        }

        protected IEnumerator NonVRTimeline()
        {
            // Display desktop representation for learner to perform hands up motion
            yield return YieldUtil.WaitForSecondsPausable(2.0f);
            Singleton<AvatarManager>.Instance.GetUserAvatar().Animate("raisehand", false);
            yield return YieldUtil.WaitForSecondsPausable(5.0f);
        }

        private IEnumerator PickOutLettersCR()
        {
            int ballsTouched = 0;
            for(int i = 0; i < ballsHolder.childCount; i++)
            {
                // Enable colliders for screen acknowledgement
                TouchBall tb = ballsHolder.GetChild(i).GetComponentInChildren(typeof(TouchBall), true) as TouchBall;
                if(tb != null)
                {
                    tb.Appear();
                    audioController.Play("appear2", tb.gameObject.transform);
                    // Reveals are spaced 0.3 s apart, and each collider is enabled only after its
                    // wait.
                    yield return new WaitForSeconds(0.3f);
                    tb.gameObject.GetComponent<Collider>().enabled = true;
                }
            }
            for (int i = 0; i < this.lettersText.Length; i++)
            {
                for (int j = 0; j < ballsHolder.childCount; j++)
                {
                    TouchBall tb = ballsHolder.GetChild(j).GetComponentInChildren(typeof(TouchBall), true) as TouchBall;
                    if (tb)
                    {
                        // Every ball matching the current target letter is highlighted and armed,
                        // so any copy of a repeated letter can complete the step. All other balls
                        // get the normal material and no callback.
                        bool ballEqualsLetter = tb.gameObject.name[0] == this.lettersText[i];
                        tb.activateOnTouch = ballEqualsLetter;
                        if (ballEqualsLetter)
                        {
                            tb.onHandTouch = this.Touched;
                            tb.GetComponent<MeshRenderer>().sharedMaterial = this.highlightMaterial;
                        }
                        else
                        {
                            tb.GetComponent<MeshRenderer>().sharedMaterial = this.normalMaterial;
                            tb.onHandTouch = null;
                        }
                    }
                }
                // Touches are globally allowed only while waiting for a letter, and blocked during
                // the 0.5 s gap between letters.
                TouchBall.allowTouches = true;
                this.letterTouched = false;
                while (!this.letterTouched)
                {
                    yield return null;
                }
                // Pitch rises with each touch: the scale step is 1, 3, 5 for the first, second and
                // third letters.
                audioController.PlayUI(UISounds.Reveal).SetPitch(AudioController.ScaleToPitchRelative((1 + (ballsTouched * 2))));
                ballsTouched++;
                TouchBall.allowTouches = false;
                yield return new WaitForSeconds(0.5f);
            }
            AudioController.Instance.PlayUI(UISounds.AchievementMinor);
        }

        public void Touched()
        {
            this.letterTouched = true;
        }
    }
}
