/*
 * Lays out one clickable bar per word timing across the holder, scaled so maxDuration seconds span
 * its full width. Each bar can later be filled with a value. Populate must run first: it copies
 * the timings, computes the scale, clears old children and creates a prefab instance per word in
 * alternating colours. SetOverlayValues then fills each bar's overlay, and a click raises onClick
 * with that word's text, start and duration.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityScale.Rect;
using Mibeza.Utility;

using static Mibeza.VoiceMetadata;
using UnityEngine.Events;

namespace Mibeza
{
    /// <summary>
    ///     A display of series of stacked bars representing a word timing track.
    /// </summary>
    public class WordTimingsGraphOverlay : MonoBehaviour
    {
        [SerializeField]
        private RectTransform holder;

        [SerializeField]
        private GameObject wordTimingAreaPrefab;

        [SerializeField]
        private Color evenColor;

        [SerializeField]
        private Color oddColor;

        [SerializeField]
        private float maxDuration = 45;

        private float unitHeight;
        private float unitWidth;


        private List<WordTiming> wordTimings;

        public void Clear()
        {
            Scenegraph.DestroyChildren(holder);
        }

        private void CalcScale(RectTransform parentHolderRect)
        {
            var rect = parentHolderRect.rect;
            unitHeight = rect.height;
            // Example: a 900-wide holder with maxDuration 45 gives 20 units per second, so a word
            // from 2.0 to 2.5 sits at x 40 and is 10 wide.
            unitWidth = rect.width/maxDuration;
        }

        private void ButtonClicked(int i)
        {
            // Duration is end minus start; for example, 2.0 to 2.5 gives 0.5.
            onClick?.Invoke(wordTimings[i].text, wordTimings[i].startTime, wordTimings[i].endTime - wordTimings[i].startTime);
        }

        public void SetOverlayValues(List<float> values)
        {
            if (wordTimings == null || wordTimings.Count == 0)
            {
                Debug.LogError("Need to call this after populating");
                return;
            }

            if (values.Count != wordTimings.Count)
            {
                Debug.LogError("Should be one data value per word");
                return;
            }

            // Values are matched to children by index, so the holder's children must be exactly
            // the bars Populate created, in order.
            for (var i = 0; i < holder.childCount; i++)
            {
                var child = holder.GetChild(i);
                var elementHolder = Scenegraph.FindInChildren(child, "Overlay");
                var bar = elementHolder.gameObject.GetComponent<Image>();
                // Unity clamps fillAmount to 0..1, so values should be fractions.
                bar.fillAmount = values[i];
                bar.color = BarColor(i);
            }
        }

        private Color BarColor(int index)
        {
            return index % 2 == 0 ? evenColor : oddColor;
        }

        public void Populate(IEnumerable<WordTiming> wordTimings)
        {
            this.wordTimings = wordTimings.ToList();

            CalcScale(holder);


            Clear();
            var i = 0;
            foreach (var wordTiming in this.wordTimings)
            {
                var go = Instantiate(wordTimingAreaPrefab, holder);
                var rectTransform = go.GetComponent<RectTransform>();
                rectTransform.anchoredPosition = new Vector2(unitWidth * wordTiming.startTime, 0);
                // A zero height delta makes the bar exactly as tall as its vertical anchors span.
                rectTransform.sizeDelta = new Vector2(unitWidth * (wordTiming.endTime - wordTiming.startTime), 0);
                var text = go.GetComponentInChildren<TextMeshProUGUI>();

                text.text = wordTiming.text;
                var bar = go.GetComponent<Image>();
                bar.color = BarColor(i);
                var button = go.GetComponent<Button>();
                // Copying i gives each listener its own index. Capturing i itself would give every
                // button the final count.
                var elementNum = i;
                button.onClick.AddListener(() => { ButtonClicked(elementNum); });
                i++;
            }
        }

        public delegate void OnTimingClick(string word, float start, float duration);

        public event OnTimingClick onClick;
    }
}
