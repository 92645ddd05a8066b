using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A table item containing text fields and an image
/// </summary>
public class TableItem : MonoBehaviour
{
    /// <summary>
    /// Fields are assigned in the inspector on the prefab.
    /// </summary>
    public TMP_Text title;
    public TMP_Text subTitle;
    public Image image;
}
