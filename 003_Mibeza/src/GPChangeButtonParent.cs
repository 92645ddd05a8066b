/*
 * Moves one button spawned by the sibling GPButtonSpawner under another transform once spawning
 * finishes. It does this by subscribing to the spawner's OnSpawnComplete while this component is
 * enabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GPChangeButtonParent : MonoBehaviour
{
    #region Public

    [SerializeField] private Transform lastButtonParent;
    [SerializeField] private int buttonElementNumber;

    [HideInInspector]
    public Mibeza.GenericPopupSequence mainSequence;
    #endregion

    private GPButtonSpawner buttonSpawner;

    private void OnEnable()
    {
        buttonSpawner = GetComponent<GPButtonSpawner>();
        // OnEnable runs before the spawner's Start schedules Init, so the handler is in place when
        // spawning completes. Unsubscribing in OnDisable prevents a double subscription when the
        // component is enabled again.
        buttonSpawner.OnSpawnComplete += ChangeLastButtonParent;
    }

    private void OnDisable()
    {
        buttonSpawner.OnSpawnComplete -= ChangeLastButtonParent;
    }

    void Start()
    {
        mainSequence = GetComponentInParent<Mibeza.GenericPopupSequence>();
        buttonSpawner = GetComponent<GPButtonSpawner>();
    }

    private void ChangeLastButtonParent()
    {
        // spawnedButtons skips buttons whose localised text is blank, so this index may not match
        // the button ID. It must be less than the number of buttons actually spawned.
        buttonSpawner.spawnedButtons[buttonElementNumber].transform.parent = lastButtonParent;
    }
}
