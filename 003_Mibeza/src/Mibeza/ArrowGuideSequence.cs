using System.Collections;
using Mibeza.Utility;
using Sirenix.OdinInspector;
using TMPro;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Points an arrow in front of the user's view at a script target until the user looks at it
    /// (or the timeout passes), with a localised hint. With lookBack the user is then guided back
    /// to lookBackTarget, or to where they were looking when the guide started.
    /// </summary>
    public class ArrowGuideSequence : Sequence
    {
        [Header("Set via Node")]
        [ReadOnly] public string target;
        [ReadOnly] public float timeout;
        [ReadOnly] public bool lookBack;
        [ReadOnly] public string lookBackTarget;
        [ReadOnly] public string localisationID;

        [SerializeField] private Transform arrow;
        [SerializeField] private TextMeshProUGUI hintText;
        [SerializeField] private float distanceFromView = 1.5f;
        [Tooltip("How close, in degrees, the view must come to the target")]
        [SerializeField] private float lookAngle = 15f;

        private const string DEFAULT_LOCALISATION_ID = "arrowGuide";

        protected override IEnumerator TimelineCR()
        {
            var view = Camera.main ? Camera.main.transform : null;
            if (view == null)
            {
                Debug.LogWarning("Arrow guide has no camera to guide");
                yield break;
            }

            Vector3 startLookPoint = view.position + view.forward * distanceFromView;
            string hintID = string.IsNullOrEmpty(localisationID) ? DEFAULT_LOCALISATION_ID : localisationID;

            var guideTarget = ScriptTarget.Find(target);
            if (guideTarget)
                yield return GuideCR(view, () => guideTarget.transform.position, hintID + "/text");
            else
                Debug.LogWarning($"Arrow guide target {target} not found");

            if (lookBack)
            {
                var backTarget = string.IsNullOrEmpty(lookBackTarget) ? null : ScriptTarget.Find(lookBackTarget);
                if (backTarget)
                    yield return GuideCR(view, () => backTarget.transform.position, hintID + "/lookBack");
                else
                    yield return GuideCR(view, () => startLookPoint, hintID + "/lookBack");
            }

            if (arrow)
                arrow.gameObject.SetActive(false);
        }

        /// <summary>
        /// Ends when the view points within lookAngle of the target, or after timeout seconds when
        /// timeout is above zero.
        /// </summary>
        private IEnumerator GuideCR(Transform view, System.Func<Vector3> targetPosition, string hintKey)
        {
            if (hintText)
                hintText.text = Localisation.GetText(hintKey);
            if (arrow)
                arrow.gameObject.SetActive(true);

            float timer = 0;
            while (timeout <= 0 || timer < timeout)
            {
                Vector3 toTarget = targetPosition() - view.position;
                if (Vector3.Angle(view.forward, toTarget) <= lookAngle)
                    break;

                if (arrow)
                {
                    arrow.position = view.position + view.forward * distanceFromView;
                    arrow.rotation = Quaternion.LookRotation(targetPosition() - arrow.position);
                }

                yield return null;
                timer += Time.deltaTime;
            }
        }
    }
}
