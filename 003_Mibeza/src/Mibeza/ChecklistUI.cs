using System.Collections;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// A list of checklist rows: each child is one item with a "Text" label and "Tick" and
    /// "Cross" marks. ShowCR fades the active items in one after another.
    /// </summary>
    public class ChecklistUI : MonoBehaviour
    {
        [SerializeField] private float itemFadeDuration = 0.2f;
        [SerializeField] private float itemInterval = 0.15f;

        public int NumItems => transform.childCount;

        /// <summary>
        /// The index-th row, or null past the last one.
        /// </summary>
        public GameObject GetItem(int index)
        {
            if (index < 0 || index >= transform.childCount)
                return null;
            return transform.GetChild(index).gameObject;
        }

        /// <summary>
        /// Sets the row's label and shows the tick when passed, the cross otherwise.
        /// </summary>
        public void PopulateItem(GameObject item, string text, bool passed)
        {
            item.SetText("Text", text);
            var tick = item.transform.FindInChildren("Tick");
            var cross = item.transform.FindInChildren("Cross");
            if (tick)
                tick.gameObject.SetActive(passed);
            if (cross)
                cross.gameObject.SetActive(!passed);
        }

        /// <summary>
        /// Fades the active rows in, top to bottom; rows without a CanvasGroup just appear.
        /// </summary>
        public IEnumerator ShowCR()
        {
            for (int i = 0; i < transform.childCount; i++)
            {
                GameObject item = transform.GetChild(i).gameObject;
                if (!item.activeSelf)
                    continue;

                var group = item.GetComponent<CanvasGroup>();
                if (group)
                {
                    group.alpha = 0;
                    float time = 0;
                    while (time < itemFadeDuration)
                    {
                        time += Time.deltaTime;
                        group.alpha = Mathf.Clamp01(time / itemFadeDuration);
                        yield return null;
                    }
                    group.alpha = 1;
                }
                yield return new WaitForSeconds(itemInterval);
            }
        }
    }
}
