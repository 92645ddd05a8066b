/*
 * Holds the text and optional image for each column of one table row. It fills them from a list of
 * strings, matched to columns by position.
 */
using System.Collections.Generic;
using TMPro;

using UnityEngine;
using UnityEngine.UI;

namespace Mibeza.UI
{
    public class RowReferences : MonoBehaviour
    {
        [System.Serializable]
        public class ColumnClass
        {
            public TMP_Text columnText;
            public Image columnImage;
        }

        public List<ColumnClass> columnInfo = new List<ColumnClass>();

        public void FillRows(string id, List<string> rowString, Color? rowPointColor = null)
        {
            int iChild = 0;

            foreach (var _columnInfo in columnInfo)
            {
                // rowString needs at least as many entries as columnInfo, or the list indexer
                // throws.
                _columnInfo.columnText.text = rowString[iChild];

                iChild++;

                if (_columnInfo.columnImage != null)
                {
                    // Column images are tinted with the row colour when one is given, and hidden
                    // otherwise.
                    if (rowPointColor != null)
                    {
                        _columnInfo.columnImage.color = rowPointColor ?? Color.white;
                    }
                    else
                    {
                        _columnInfo.columnImage.gameObject.SetActive(false);
                    }
                }
            }
        }
    }
}
