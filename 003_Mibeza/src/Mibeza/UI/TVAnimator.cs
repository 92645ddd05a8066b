/*
 * Plays tween or Animator animations on one UI element, chosen by a string ID, and lets any code
 * change named text objects through a static event. Each AnimationClass entry pairs an ID with a
 * type and its start and end values. DoAnimation runs every entry whose ID matches, so entries
 * sharing an ID play together. Tweens use DOTween on the element's CanvasGroup or RectTransform.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza.UI
{
    [RequireComponent(typeof(CanvasGroup))]
    public class TVAnimator : MonoBehaviour
    {
        [Serializable]
        public class AnimationClass
        {
            public string id;
            public AnimationType animationType;
            public float fadeStart;
            public float fadeEnd = 1;
            public Vector2 startPos;
            public Vector2 endPos;
            public Vector2 startScale;
            public Vector2 endScale;
            public float duration = 1;
            public Animator animator;
            public float delay;
        }
        public enum AnimationType
        {
            None,
            Fade,
            Move,
            Scale,
            Animator
        }

        /// <summary>
        /// Because this is static, one invocation reaches every enabled TVAnimator, since each one
        /// subscribes in OnEnable and unsubscribes in OnDisable.
        /// </summary>
        public static Action<string, string> OnTextChanged;

        public List<AnimationClass> animationData = new List<AnimationClass>();

        private void OnEnable()
        {
            OnTextChanged += ChangeText;
        }

        private void OnDisable()
        {
            OnTextChanged -= ChangeText;
        }

        public void DoAnimation(string id)
        {
            foreach(AnimationClass data in animationData)
            {
                if (data.id == id)
                {
                    CheckAnimation(data);
                }
            }

            void CheckAnimation(AnimationClass currentAnimation)
            {
                switch (currentAnimation.animationType)
                {
                    case AnimationType.Fade:
                        DoFade(currentAnimation);
                        break;
                    case AnimationType.Move:
                        DoMove(currentAnimation);
                        break;
                    case AnimationType.Scale:
                        DoScale(currentAnimation);
                        break;
                    case AnimationType.Animator:
                        // The trigger name is the entry's ID, so the Animator needs a trigger with
                        // the same name, and animator must be assigned.
                        currentAnimation.animator.SetTrigger(currentAnimation.id);
                        break;
                    default:
                        break;
                }
            }
        }

        private void DoFade(AnimationClass animationData)
        {
            // From sets the alpha to fadeStart at once. With fadeStart 0, fadeEnd 1, duration 1
            // and delay 0.5, the element turns invisible, waits half a second, then is fully
            // visible at 1.5 seconds.
            gameObject.GetComponent<CanvasGroup>()
                          .DOFade(animationData.fadeEnd, animationData.duration)
                          .From(animationData.fadeStart)
                          .SetDelay(animationData.delay);
        }
        
        private void DoMove(AnimationClass animationData)
        {
            GetComponent<RectTransform>().anchoredPosition = animationData.startPos;
            GetComponent<RectTransform>()
                .DOAnchorPos(animationData.endPos, animationData.duration)
                .SetDelay(animationData.delay);
        }

        private void DoScale(AnimationClass animationData)
        {
            // Vector2 converts to Vector3 with z set to 0, for both the start and the end scale.
            GetComponent<RectTransform>().localScale = animationData.startScale;
            GetComponent<RectTransform>()
                .DOScale(animationData.endScale, animationData.duration)
                .SetDelay(animationData.delay);
        }

        public void ChangeText(string id, string newText)
        {
            // Matches on the GameObject's name, not on any animation ID, and the object must also
            // carry a TMP_Text.
            if (gameObject.name != id)
                return;

            gameObject.GetComponent<TMP_Text>().text = newText;
        }
    }
}
