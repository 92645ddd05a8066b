/*
 * Toggles the "developerMode" config flag after a burst of quick clicks on the Button on this
 * object, then logs the new state, plays a matching UI sound and shows or hides an optional
 * object. The click handler is attached only while the component is enabled. A run of clicks
 * starts over whenever more than one second passes between two clicks.
 */
using Mibeza.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Mibeza;

public class DebugModeButton : MonoBehaviour
{
    [SerializeField]
    private int clicksRequired = 5;
    [SerializeField]
    private GameObject enabledOnActive;
    private float lastClickTime;
    private int clickCounter;
    private const float MAX_TIME_BETWEEN_CLICKS = 1;
    private const string DEVELOPER_MODE_KEY = "developerMode";

    private void OnEnable()
    {
        GetComponent<Button>().onClick.AddListener(OnClicked);
    }

    private void OnDisable()
    {
        GetComponent<Button>().onClick.RemoveListener(OnClicked);
    }

    private void OnClicked()
    {
        if (Time.time - lastClickTime > MAX_TIME_BETWEEN_CLICKS)
        {
            clickCounter = 0;
        }

        clickCounter++;
        lastClickTime = Time.time;

        // The test is strictly greater, so with the default of 5 the sixth quick click flips the
        // mode. The counter then starts again from zero.
        if (clickCounter > clicksRequired)
        {
            bool debugMode = ConfigManager.GetBool(DEVELOPER_MODE_KEY, false);
            debugMode = !debugMode;

            ConfigManager.SetBool(DEVELOPER_MODE_KEY, debugMode, ConfigManager.Layer.Volatile, true);

            BSLogger.Log($"Debug mode changed to {debugMode}", BSLogger.LogClassification.Info);

            if (debugMode)
            {
                AudioController.Instance.PlayUI(UISounds.AchievementMajor);
                enabledOnActive?.SetActive(true);
            }
            else
            {
                AudioController.Instance.PlayUI(UISounds.Rewind);
                enabledOnActive?.SetActive(false);
            }

            clickCounter = 0;
        }
    }

    void Update()
    {
    }
}
