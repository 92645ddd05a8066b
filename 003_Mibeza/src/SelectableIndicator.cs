/*
 * Shows and hides a focus highlight on its own object. The first Show finds the scene's
 * UINavigator, instantiates that navigator's focus prefab as a child and keeps it; later calls
 * only reactivate that same instance.
 */
using Mibeza;
using UnityEngine;

public class SelectableIndicator : MonoBehaviour, IHideable
{
    private GameObject indicator;

    private UINavigator uiNavigator;

    public bool Visible
    {
        // False before the first Show, because no indicator instance exists yet.
        get { return indicator && indicator.activeInHierarchy; }
    }

    public void Show(System.Action onComplete = null)
    {
        if (!uiNavigator)
        {
            uiNavigator = FindObjectOfType<UINavigator>();
        }

        if (!indicator)
        {
            indicator = Instantiate(uiNavigator.elementFocusIndicatorPrefab, transform);
        }

        if (indicator)
        {
            indicator.SetActive(true);
        }
    }

    public void Hide(System.Action onComplete = null)
    {
        if (indicator)
        {
            indicator.SetActive(false);
        }
    }
}
