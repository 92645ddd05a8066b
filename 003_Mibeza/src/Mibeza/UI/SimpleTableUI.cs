/*
 * Builds a clickable table by instantiating a row prefab under rowParent for each AddRow call.
 * Rows get alternating background colours, and each row's click passes its id to the given
 * callback. An optional bottomRow is kept as the last child and survives DestroyRows.
 */
using System;
using System.Collections.Generic;
using Mibeza.Utility;

using UnityEngine;
using UnityEngine.UI;

namespace Mibeza.UI
{
    public class SimpleTableUI : MonoBehaviour
    {
        public GameObject rowPrefab;

        public Transform rowParent;

        public Transform bottomRow;

        public Color32[] rowColors = { ColorSwatch.White, ColorSwatch.Moon };

        public void AddRow(string id, List<string> rowValues, Action<string> rowAction, Color? rowPointColor = null)
        {
            GameObject go = Instantiate(rowPrefab, rowParent);

            RowReferences rowReference = go.GetComponent<RowReferences>();

            if (rowColors?.Length > 0)
            {
                ColorBlock colors = go.GetComponent<Button>().colors;

                // childCount already includes the new row, so the first row added to an empty
                // parent gets index 1 % 2, the second colour.
                colors.normalColor = rowColors[rowParent.transform.childCount % rowColors.Length];
                go.GetComponent<Button>().colors = colors;
            }

            rowReference.FillRows(id, rowValues, rowPointColor);

            go.GetComponent<Button>().onClick.AddListener(() =>
            {
                // Each row's click passes its own id to the callback given with that row.
                rowAction.Invoke(id);
            });

            if (bottomRow != null)
            {
                bottomRow.SetAsLastSibling();
            }
        }

        public void DestroyRows()
        {
            if (bottomRow != null)
            {
                // Detaching bottomRow keeps DestroyChildren from removing it. It is re-parented
                // right after.
                bottomRow.parent = null;
            }

            Scenegraph.DestroyChildren(rowParent);

            if (bottomRow != null)
            {
                bottomRow.parent = rowParent;
            }
        }
    }
}
