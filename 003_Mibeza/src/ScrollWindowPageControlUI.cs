/*
 * Shows one indicator per page of a ScrollingWindow and colours the indicator of the current page.
 * It rebuilds the indicators whenever the window raises OnPopulate and recolours them on every
 * OnChange. It is subscribed to both events only while enabled.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Mibeza.Utility;

public class ScrollWindowPageControlUI : MonoBehaviour
{
    [SerializeField] RectTransform holder;

    [SerializeField] GameObject prefab;

    [FormerlySerializedAs("scrollWindow")]
    [SerializeField] ScrollingWindow scrollingWindow;

    [SerializeField] Color normalColor;

    [SerializeField] Color activeColor;

    void Start()
    {
    }

    private void OnEnable()
    {
        scrollingWindow.OnPopulate += Init;
        scrollingWindow.OnChange += HighlightActivePage;
    }

    private void OnDisable()
    {
        scrollingWindow.OnPopulate -= Init;
        scrollingWindow.OnChange -= HighlightActivePage;
    }

    private void Init()
    {
        // Old indicators are cleared before the rebuild because HighlightActivePage treats child
        // index i of holder as page i.
        holder.DestroyImmediateChildren();
        for(var i = 0; i < scrollingWindow.NumPages; i++)
        {
            Instantiate(prefab, holder);
        }
        HighlightActivePage();
    }

    private void HighlightActivePage()
    {
        for(int i = 0; i < holder.childCount; i++)
        {
            SetWidgetHighlightState(holder.GetChild(i).gameObject, i == scrollingWindow.ActivePage);
        }
    }

    private void SetWidgetHighlightState(GameObject go, bool highlight)
    {
        go.GetComponent<Image>().color = highlight ? activeColor : normalColor;
    }
}
