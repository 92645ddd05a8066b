/*
 * Fills a panel with clickable items described by TableClass entries, either in one grid or spread
 * across set columns by each entry's column number. Each build first destroys the items from the
 * last build, which are tracked in tableObjs, then creates one prefab per entry, copies its sprite
 * and texts, and connects its button to the entry's action. Items past a limit are still created
 * but left inactive, and speech keys number the items from 1 in input order.
 */
using System.Collections.Generic;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using UnityEngine.Events;

namespace Mibeza.UI
{
    public class TableUI : MonoBehaviour
    {
        [Header("Text Objects")]
        [SerializeField] private TMP_Text titleText = default;
        [SerializeField] private TMP_Text descriptionText = default;

        [Header("Grid Information")]
        [SerializeField] private Transform gridParent = default;
        [SerializeField] private TableItem gridItem = default;
        [SerializeField] private int maxGridItems = default;

        [Header("Column Information")]
        [SerializeField] private Transform columnsParent = default;
        [SerializeField] private Transform[] columns = default;
        [SerializeField] private TableItem columnItem = default;
        [SerializeField] private int maxColumnItems = default;
        [SerializeField] private TMP_Text leftTitle = default;
        [SerializeField] private TMP_Text rightTitle = default;

        [Header("Table Item Information")]
        [SerializeField] private List<GameObject> tableObjs = new List<GameObject>();
        
        private Transform contentParent = null;
        private TableItem tablePrefab;

        /// <summary>
        /// Builds all items under the grid parent. The limit is checked against the running total,
        /// so with maxGridItems 6 and 8 entries, items 7 and 8 stay inactive.
        /// </summary>
        public void InitialiseGrid(string title, string description, List<TableClass> tableItems)
        {
            RemoveAllItems();

            titleText.text = title;
            descriptionText.text = description;
            contentParent = gridParent;
            tablePrefab = gridItem;
  
            int buttonCount = 0;
            foreach (TableClass item in tableItems)
            {
                TableItem newItems = Instantiate(tablePrefab, contentParent);
                tableObjs.Add(newItems.gameObject);
                newItems.image.sprite = item.image;
                newItems.title.text = item.title;
                if (newItems.subTitle != null) newItems.subTitle.text = item.subTitle;
                newItems.GetComponent<Button>().onClick.AddListener(() =>
                {
                    item.buttonEvent?.Invoke();
                });
                newItems.gameObject.SetActive(tableObjs.Count <= maxGridItems);

                buttonCount++;
                newItems.GetComponent<Utility.BSButton>().UpdateSpeechKey(buttonCount.ToString());
            }   

            contentParent.gameObject.SetActive(true);
        }

        /// <summary>
        /// Builds items in the column given by each entry's columnNumber, which must be a valid
        /// index into columns. The limit is checked per column.
        /// </summary>
        public void InitialiseColumns(string title, string description, List<TableClass> tableItems)
        {
            RemoveAllItems();

            titleText.text = title;
            descriptionText.text = description;
            tablePrefab = columnItem;

            int buttonCount = 0;
            foreach (TableClass item in tableItems)
            {
                contentParent = columns[item.columnNumber];
                TableItem newItems = Instantiate(tablePrefab, contentParent);
                
                tableObjs.Add(newItems.gameObject);
                newItems.gameObject.name = item.title;
                newItems.image.sprite = item.image;
                newItems.title.text = item.title;
                if (newItems.subTitle != null) newItems.subTitle.text = item.subTitle;
                
                newItems.GetComponent<Button>().onClick.AddListener(() =>
                {
                    item.buttonEvent?.Invoke();
                });
                // childCount includes the item just added and any other children of that column,
                // so with maxColumnItems 3 the fourth item in a column stays inactive.
                newItems.gameObject.SetActive(contentParent.childCount <= maxColumnItems);

                buttonCount++;
                newItems.GetComponent<Utility.BSButton>().UpdateSpeechKey(buttonCount.ToString());
            }   

            columnsParent.gameObject.SetActive(true);
        }

        public void ChangeColumnTitles(string left, string right)
        {
            leftTitle.text = left;
            rightTitle.text = right;
        }

        /// <summary>
        /// DestroyImmediate removes old items at once rather than at the end of the frame, so the
        /// childCount checks in the next build count only new items.
        /// </summary>
        private void RemoveAllItems()
        {
            if (tableObjs.Count == 0) return;

            for (int i = 0; i < tableObjs.Count; i++)
            {
                DestroyImmediate(tableObjs[i]);
            }
            tableObjs.Clear();
        }

        [System.Serializable]
        public class TableClass
        {
            public string title;
            public string subTitle;
            public Sprite image;
            public int columnNumber;
            public UnityAction buttonEvent;
        }
    }
}
