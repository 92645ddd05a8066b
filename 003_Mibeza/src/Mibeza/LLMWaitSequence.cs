/*
 * Holds a sequence open while an LLM request or chat request, looked up by id, is still waiting
 * for a response, up to a timeout. If the response is waiting at the start, each configured avatar
 * can get a thinking animation after a random delay, interjection audio, and a thinking icon
 * placed at its head. A loading popup appears once the wait passes a spawn time. When the wait
 * ends, pending animation delays are cancelled, avatars are set back to idle, thinking behaviour
 * is switched off, and the popups are hidden. animationTasks and cancellationTokenSource link the
 * scheduling pass, DelayAnimation and the cleanup pass.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Mibeza.Avatars;
using Mibeza.LLM;
using Mibeza.UI;
using Mibeza.Utility;
using Mibeza.VR;
using UnityEngine;
using Avatar = Mibeza.Avatars.Avatar;
using Debug = UnityEngine.Debug;

namespace Mibeza
{
    public class LLMWaitSequence : Sequence
    {
        /// <summary>
        /// The caller sets these ids, and TimelineCR uses them to fetch the requests from
        /// LLMManager.
        /// </summary>
        [ReadOnly]
        public string llmRequestID;
        [ReadOnly]
        public string llmChatRequestID;
        [ReadOnly]
        public LLMWaitConfig llmWaitConfig;
        [ReadOnly]
        public LLMManager.PromptType promptType;
        
        [SerializeField]
        [Header("UI")]
        private DialogUI loadingUI;

        [SerializeField] private GameObject thinkingPopupPrefabLeft;
        [SerializeField] private GameObject thinkingPopupPrefabRight;
        [SerializeField] private Transform thinkingPopupsHolder;
        [SerializeField] private DialogUI thinkingPopups;
        
        private float waitTimer;
        private List<Task> animationTasks = new List<Task>();
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// Each avatar's thinking animation starts at a random time between 0 and 2 seconds, so
        /// avatars do not all start together.
        /// </summary>
        private const float minDelay = 0f; 
        private const float maxDelay = 2f;

        /// <summary>
        /// Waits out the delay, then plays "thinking". If the token is cancelled first, Task.Delay
        /// throws TaskCanceledException, which is caught so that avatar simply never animates.
        /// </summary>
        private async Task DelayAnimation(Avatar avatar, float delay)
        {
            try { 
                await Task.Delay(System.TimeSpan.FromSeconds(delay), cancellationTokenSource.Token);
                avatar.Animate("thinking");
            } 
            catch (TaskCanceledException) 
            { 
            
            }
        }
        
        protected override IEnumerator TimelineCR()
        {
            AppSettings.HardPauseAllowed = false;
            LLMRequest request = LLMManager.Instance.GetLLMRequest(llmRequestID);
            LLMChatRequest chatRequest = LLMManager.Instance.GetLLMChatRequest(llmChatRequestID);
            
            // With neither response object present, the sequence ends at once, with no visuals and
            // no cleanup.
            if (!(request?.response.Response != null || chatRequest?.chatResponse.ChatResponse != null)) 
                yield break;
            // Wait visuals are set up only if a response is still Waiting at this point. If it has
            // already finished, the loop below exits at once and cleanup follows.
            if (request?.response.Response.status == LLMResponseStatus.Waiting || chatRequest?.chatResponse.ChatResponse.status == LLMResponseStatus.Waiting)
            {
                if (llmWaitConfig.avatarsConfigs != null && llmWaitConfig.avatarsConfigs.Length != 0)
                {
                    cancellationTokenSource = new CancellationTokenSource();
                    foreach (LLMWaitConfig.AvatarWaitConfig avatarConfig in llmWaitConfig.avatarsConfigs)
                    {
                        Avatar avatarToAnimate =
                                AvatarManager.Instance.GetAvatar(avatarConfig.name, true);
                        if (avatarConfig.playAnimations)
                        {
                            
                            if (avatarConfig.playAnimations)
                            {
                                // For example, a delay of 1.3 plays "thinking" about 1.3 seconds
                                // from now, unless the wait ends first and the token is cancelled.
                                float delay = UnityEngine.Random.Range(minDelay, maxDelay);

                                // Schedule the animation to start after the delay
                                var delayedAnimationTask = DelayAnimation(avatarToAnimate, delay);
                                animationTasks.Add(delayedAnimationTask);
                            }
                        }
                        if (avatarConfig.playInterjections)
                        {
                            //load interjection clips if available.
                            if (avatarConfig.interjectionAudioData != null)
                            {
                                // Thinking behaviour is enabled only when interjection clips
                                // exist, and the reset pass below checks the same condition before
                                // disabling it.
                                avatarToAnimate.LoadInterjectionClips(avatarConfig.interjectionAudioData);
                                avatarToAnimate.SetThinkingBehaviour(true);
                            }
                        }

                        if (avatarConfig.showThinkingIcon)
                        {
                            GameObject go = null;
                            // An icon side other than Left or Right leaves go null, so no icon is
                            // placed.
                            switch (avatarConfig.iconSide)
                            {
                                case LLMWaitConfig.IconSide.Left:
                                    go = Instantiate(thinkingPopupPrefabLeft, thinkingPopupsHolder);
                                    break;
                                case LLMWaitConfig.IconSide.Right:
                                    go = Instantiate(thinkingPopupPrefabRight, thinkingPopupsHolder);
                                    break;
                            }

                            if (go != null)
                            {
                                // The icon is placed at the avatar's average head position, then
                                // turned to face the active rig's eye target.
                                go.transform.position = avatarToAnimate.AverageHeadPosition;
                                PositionHelper.UIBillboard(go.transform,PlayerRigManager.Instance.ActiveRig.eyeTarget);
                            }
                        }
                    }
                }
            }

            if (thinkingPopups != null)
            {
                thinkingPopups.Show();
            }

            waitTimer = 0;
            // Loops while a response exists, either one is Waiting, and waitTimer has not passed
            // the timeout. For example, with a timeout of 10 and a spawn time of 3, the loading
            // popup shows about 3 seconds in, and the loop stops near 10 seconds if the response
            // is still waiting.
            while ((request?.response.Response != null || chatRequest?.chatResponse.ChatResponse!=null) && ((request?.response.Response.status == LLMResponseStatus.Waiting || chatRequest?.chatResponse.ChatResponse.status== LLMResponseStatus.Waiting) && waitTimer <= llmWaitConfig.timeout))
            {
                waitTimer += UnityEngine.Time.deltaTime; 
                // The Visible check makes the loading popup populate and show only once.
                if (waitTimer >= llmWaitConfig.loadingPopupSpawnTime && !loadingUI.Visible)
                {
                    loadingUI.PopulateWithLocalisationIDs(llmWaitConfig.loadingPopupID, "");
                    loadingUI.Show();
                }
                yield return null;
            }
            
            //cancel tokens if not completed. This is cancel scheduled tasks
            if (animationTasks != null && animationTasks.Count > 0)
            {
                // Tasks are added only in the branch that creates cancellationTokenSource, so a
                // non-empty list means the source exists.
                cancellationTokenSource.Cancel();
            }
            
            //reset avatars
            if (llmWaitConfig.avatarsConfigs != null && llmWaitConfig.avatarsConfigs.Length != 0)
            {
                foreach (LLMWaitConfig.AvatarWaitConfig avatarConfig in llmWaitConfig.avatarsConfigs)
                {
                    // Avatars are fetched again by name, and each reset mirrors the condition
                    // under which the matching effect was enabled.
                    Avatar avatarToAnimate =
                        AvatarManager.Instance.GetAvatar(avatarConfig.name, true);
                    if (avatarConfig.playAnimations)
                    {
                        if (avatarConfig.playAnimations)
                        {
                            avatarToAnimate.SetToIdleAnimation();
                        }
                    }

                    if (avatarConfig.playInterjections)
                    {
                        if (avatarConfig.interjectionAudioData != null)
                        {
                            avatarToAnimate.SetThinkingBehaviour(false);
                        }
                    }
                }
            }
            
            if (thinkingPopups != null)
            {
                thinkingPopups.Hide();
            }
            // The loading popup is hidden only if the timer reached its spawn time and showed it.
            if (loadingUI.Visible)
                loadingUI.Hide();
        }
    }
}
