/*
 * Sits on a parent object, broadcasts animation IDs to every TVAnimator below it, and adds a
 * watermark when the current scenario's slide bank enables one. Awake collects the animators
 * first, so StartAnimation reaches those that were present and active at that moment.
 */
using System.Collections.Generic;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza.UI
{
    public class TVAnimationMaster : MonoBehaviour
    {
        public List<TVAnimator> tvAnimators = new List<TVAnimator>();

        public void Awake()
        {
            FindAllTVAnimatorsInChilren();

            if (ScenarioManager.Instance != null && ScenarioManager.Instance.CurrentScenario != null)
            {
                if (ScenarioManager.Instance.CurrentScenario.slideBank.enableWatermark)
                {
                    CreateWatermark(ScenarioManager.Instance.CurrentScenario.slideBank.watermarkText);
                }
            }
        }
        public void FindAllTVAnimatorsInChilren()
        {
            // Clearing first stops repeated calls from adding the same animator twice.
            tvAnimators.Clear();
            foreach(TVAnimator tva in GetComponentsInChildren<TVAnimator>())
            {
                tvAnimators.Add(tva);
            }
        }
        public void StartAnimation(string id)
        {
            if (string.IsNullOrEmpty(id))
                return;
            
            for (int i = 0; i < tvAnimators.Count; i++)
            {
                tvAnimators[i].DoAnimation(id);
            }
        }
        private void CreateWatermark(string watermarkText)
        {
            // The watermark prefab must contain a TextMeshProUGUI in its hierarchy. Otherwise text
            // is null and the next assignment throws.
            GameObject watermarkInstance = Instantiate(ScenarioManager.Instance.CurrentScenario.slideBank.watermarkPrefab, transform);
            TMPro.TMP_Text text = watermarkInstance.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            text.text = watermarkText;
        }
    }
}
