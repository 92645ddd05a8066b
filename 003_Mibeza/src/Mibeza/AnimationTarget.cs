/*
 * Script target that answers any command by firing the animator trigger the command names, or by
 * playing its audio source when no animator is attached.
 */
using UnityEngine;

namespace Mibeza
{
    public class AnimationTarget : ScriptTarget
    {
        private AudioSource audioSource;
        private Animator animator;

        public void Start()
        {
            audioSource = GetComponent<AudioSource>();
            animator = GetComponent<Animator>();
        }

        public override void SetCommand(string animationCommand)
        {
            if (animator)
            {
                // An empty command fires the "Play" trigger.
                var animation = animationCommand == "" ? "Play" : animationCommand;
                animator.ResetTrigger(animation);
                animator.SetTrigger(animation);
            }
            else if (audioSource)
                audioSource.Play();
        }
    }
}
