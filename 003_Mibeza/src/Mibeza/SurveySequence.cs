/*
 * Runs one survey through a SurveyUI instantiated under this object, optionally wrapped in a fade
 * that unloads avatars and, in flat mode, moves the player to the environment's hero view. Results
 * can be cleared first. For a LikertSurvey the answered question ID is recorded and, when the
 * owning SurveyNode asks for branching, the last result picks exit "A" or "B". Soft pause is
 * allowed while it runs and is withdrawn again afterwards only when exitSurvey is set.
 */
using System.Collections;
using Mibeza.Avatars;
using Mibeza.UI;
using Mibeza.Utility;
using Mibeza.VR;
using CurvedUI;
using Sirenix.OdinInspector;
using UnityEngine;

namespace Mibeza
{
    public class SurveySequence : Sequence
    {
        [ReadOnly]
        public SurveyUI surveyUI;
        [ReadOnly]
        public Survey   survey;
        [ReadOnly]
        public bool     exitSurvey = true;
        
        // Used when survey is accessed multiple times and you only want to display a limited number of question
        // every time it is accessed
        [ReadOnly]
        public string   questionID;
        
        [ReadOnly]
        public bool resetResults;
        
        [ReadOnly]
        public bool allowSkip;
        
        public override bool AllowUserSkip()
        {
            return allowSkip;
        }
        
        /// <summary>
        /// Replaces any existing survey UI with a fresh instance of the prefab, parented here at
        /// zero local position and rotation; in VR it also gets CurvedUISettings.
        /// </summary>
        public void SetSurveyUI(GameObject surveyUIprefab)
        {
            if(surveyUI)
            {
                Destroy(surveyUI.gameObject);
            }
            var surveyGo = Instantiate(surveyUIprefab);
            surveyGo.transform.SetParent(transform);
            surveyGo.transform.localPosition = Vector3.zero;
            surveyGo.transform.localRotation = Quaternion.identity;
            
            if (AppSettings.Features.VR)
            {
                surveyGo.AddComponentIfMissing<CurvedUISettings>();
            }
            
            surveyUI = surveyGo.GetComponent<SurveyUI>();
        }

        /// <summary>
        /// Surveys are skipped entirely when analytics are disabled.
        /// </summary>
        public override bool ShouldSkip()
        {
            return !AppSettings.analyticsEnabled;
        }

        protected override IEnumerator TimelineCR()
        {
            if (exitSurvey)
            {
                // The fade out hides the avatar unload and the rig move; the fade in at the end
                // reveals the new view.
                yield return ScreenFade.Active.FadeOutCR(0.5f);
                
                Singleton<AvatarManager>.Instance.UnloadAll(AppSettings.Features.VR);
                
                if (!AppSettings.Features.VR)
                {
                    var eyePosition = Singleton<EnvironmentManager>.Instance.GetHeroView();
                    if(eyePosition != null)
                    {
                        Singleton<PlayerRigManager>.Instance.ActiveRig.Transport(eyePosition.position, eyePosition.rotation, ReferencePoint.Eye, true, false);
                        
                        // Flat mode: reorient user's view to look at the centre of the room
                        Singleton<PlayerRigManager>.Instance.ActiveRig.CameraController.LookAt(eyePosition.position + eyePosition.forward);
                    }
                }
                yield return ScreenFade.Active.FadeInCR(0.5f);
            }
            
            AppSettings.SoftPauseAllowed = true;
            
            if(resetResults && survey)
            {
                survey.results.Clear();
                // An exact type check, so a subclass of LikertSurvey doesn't get questionsAnswered
                // cleared.
                if(survey.GetType() == typeof(LikertSurvey))
                {
                    (survey as LikertSurvey).questionsAnswered.Clear(); //not used currently for linear-mode surveys
                }
            }
            if (survey && surveyUI)
            {
                yield return surveyUI.Run(survey, questionID);
            }
            
            if (survey && survey.GetType() == typeof(LikertSurvey))
            {
                (survey as LikertSurvey).questionsAnswered.Add((nodeOwner as SurveyNode).questionID);
                if ((nodeOwner as SurveyNode).branchResult)
                {
                    // A last result of 1 or less exits with "A" and anything higher with "B"; for
                    // example, 1 gives A and 2 gives B.
                    if (survey.results[survey.results.Count-1] <= 1)
                    {
                        nodeOwner.OnExit("A");
                    }
                    else
                    {
                        nodeOwner.OnExit("B");
                    }
                }
            }
        }
        
        protected override IEnumerator PostTimelineCR()
        {
            if (exitSurvey)
            {
                // Matches the fade path in TimelineCR: only surveys that did the exit transition
                // take soft pause away again.
                AppSettings.SoftPauseAllowed = false;
            }
            
            return base.PostTimelineCR();
        }
    }
}
