/*
 * Counts frames and, every half second of real time, turns that count into a frames-per-second
 * value, which is shown in a text field and optionally logged.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DebugUI : MonoBehaviour
{
    #region Private

    [SerializeField] TextMeshProUGUI fpsUI;
    [SerializeField] bool useDebug;

    const float fpsCounterUpdateInterval = 0.5f;
    const string fpsDisplay = "{0} FPS";
    int fpsAccumulator = 0;

    float fpsCounterNextUpdateTime;

    int currentFps;

    #endregion

    // Start is called before the first frame update
    void Start()
    {
        // realtimeSinceStartup is not affected by Time.timeScale, so the counter keeps measuring
        // while the game is paused or slowed.
        fpsCounterNextUpdateTime = Time.realtimeSinceStartup + fpsCounterUpdateInterval;
    }

    void UpdateFPS()
    {
        fpsAccumulator++;
        if (Time.realtimeSinceStartup > fpsCounterNextUpdateTime)
        {
            // Dividing by the interval scales the count to one second, so 30 frames in 0.5 s gives
            // 60 FPS.
            currentFps = (int)(fpsAccumulator / fpsCounterUpdateInterval);
            fpsAccumulator = 0;
            // The deadline moves forward by the interval instead of being reset from the current
            // time. After a long stall it stays in the past, so the next few frames each report a
            // low value until it catches up.
            fpsCounterNextUpdateTime += fpsCounterUpdateInterval;

            if (fpsUI)
            {
                fpsUI.text = string.Format(fpsDisplay, currentFps);
            }
            if (useDebug)
            {
                Debug.Log(string.Format(fpsDisplay, currentFps));
            }
        }
    }


    void Update()
    {
        UpdateFPS();
    }

}
