using System.Collections;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Shows the review of the last analysis with the node's config (or the config the analysis
    /// ran with when the node has none), and exits when the user continues.
    /// </summary>
    public class AnalysisReviewSequence : Sequence
    {
        [HideInInspector] public AnalysisUIConfig analysisUIConfig;

        [SerializeField] private GenericAdvancedAnalysisUI analysisUI;

        protected override IEnumerator TimelineCR()
        {
            if (analysisUIConfig != null)
                Singleton<PerformanceAnalysisManager>.Instance.currentAnalysisUIConfig = analysisUIConfig;

            if (!analysisUI)
                analysisUI = GetComponentInChildren<GenericAdvancedAnalysisUI>(true);

            yield return analysisUI.RunCR();
        }
    }
}
