using UnityEngine;
using Mibeza;
using Mibeza.Utility;

/// <summary>
/// Records the number of seconds that the user is playing the session
/// and ignores the time that the user is paused
/// </summary>
public class SessionTimer : MonoBehaviour
{
    private ScenarioManager scenarioManager;

    private void Start()
    {
        scenarioManager = Singleton<ScenarioManager>.Instance;
    }

    /// <summary>
    /// secondsPlayed is only added to, never reset here.
    /// </summary>
    private void Update()
    {
        Session session = scenarioManager.currentSession;

        // only track playing time in steps and not in the step selection menu
        if (session == null || !session.started)
        {
            // Nothing is counted before the session starts or while the step selection menu is
            // open.
            return;
        }
        if (!Singleton<StepSequencer>.Instance.InsideContent())
        {
            return;
        }

        // Time during a soft pause is left out.
        if (!AppSettings.SoftPaused)
        {
            // user in control of avatar, update play time
            session.secondsPlayed += Time.deltaTime;
        }
    }
}
