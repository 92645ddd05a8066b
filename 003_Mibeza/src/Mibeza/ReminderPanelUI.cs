/*
 * Popup listing reminder lines that fade in one after another. Populate clears itemHolder and
 * instantiates one prefab per line with alpha 0. Show and Hide then tween those children's
 * CanvasGroups with staggered starts. A coroutine calls onComplete and updates visible once the
 * stagger has elapsed.
 */
using System;
using System.Collections;
using Mibeza.UI;
using Mibeza.Utility;
using DG.Tweening;
using TMPro;
using UnityEngine;

namespace Mibeza
{
    public class ReminderPanelUI : PopupUI
    {
        [SerializeField] protected GameObject itemPrefab;
        [SerializeField] protected Transform itemHolder;

        public void Populate(string lines)
        {
            // Each newline-separated line becomes one item, so a trailing newline adds an empty
            // item.
            Populate(lines.Split('\n'));
        }

        public void Populate(string[] items)
        {
            Scenegraph.DestroyChildren(itemHolder);

            var first = 0;

            foreach (var item in items)
            {
                var itemGameObj = Instantiate(itemPrefab);
                // Hides the child named "Image" on the first item only; later items keep it.
                if (first == 0)
                {
                    Scenegraph.FindInChildren(itemGameObj.transform, "Image").gameObject.SetActive(false);
                }

                itemGameObj.transform.SetParent(itemHolder, false);

                var txt = itemGameObj.GetComponentInChildren<TextMeshProUGUI>();
                txt.text = item;

                itemGameObj.GetComponent<CanvasGroup>().alpha = 0f;

                ++first;
            }
        }

        public override void Show(Action onComplete = null)
        {
            showActivated = true;
            gameObject.SetActive(true);

            var lastDelay = 0f;

            // Item i starts its 0.3 s fade after i × 0.1 s. With three items the delays are 0, 0.1
            // and 0.2, and lastDelay ends at 0.3, which is the wait before onComplete.
            for (var i = 0; i < itemHolder.childCount; i++)
            {
                var canvasGroup = itemHolder.GetChild(i).GetComponent<CanvasGroup>();
                DG.Tweening.Sequence st = DOTween.Sequence();
                st.Append(canvasGroup.DOFade(1f, 0.3f));

                if (lastDelay > 0f)
                    st.PrependInterval(lastDelay);

                lastDelay += 0.1f;
            }

            StartCoroutine(DelayedInvoke(() =>
            {
                visible = true;
                onComplete?.Invoke();
            }, lastDelay));
        }

        private IEnumerator DelayedInvoke(Action action, float delay)
        {
            yield return new WaitForSeconds(delay);
            action.Invoke();
        }

        public override void Hide(Action onComplete = null)
        {
            // Does nothing until a Show has completed, and does not call onComplete in that case.
            if (!visible) return;

            var lastDelay = 0f;

            // Runs from the last child back so items fade out in reverse order.
            for (var i = itemHolder.childCount - 1; i >= 0; i--)
            {
                var canvasGroup = itemHolder.GetChild(i).GetComponent<CanvasGroup>();
                DG.Tweening.Sequence st = DOTween.Sequence();
                st.Append(canvasGroup.DOFade(0f, 0.3f));

                if (lastDelay > 0f)
                    st.PrependInterval(lastDelay);

                lastDelay += 0.1f;
            }

            StartCoroutine(DelayedInvoke(() =>
            {
                visible = false;
                onComplete?.Invoke();
            }, lastDelay));
        }
    }
}
