using System;
using UnityEngine;
using UnityEngine.Events;
using Mibeza;
using Mibeza.Utility;

/// <summary>
/// Use this class to hook into session state events
/// that may be managed by a timed sequence on the
/// session
/// </summary>
public class SessionStateToUnityEvent : MonoBehaviour
{
    [Serializable]
    public class KeyValueUnityEventPair
    {
        public string key;
        public string value;
        public UnityEvent unityEvent;
    }

    [SerializeField] private KeyValueUnityEventPair[] commands = default;

    private ScenarioManager scenarioManager;

    private void Awake()
    {
        Check();
    }

    /// <summary>
    /// Fires every command whose session state matches; it runs from Awake and can also be called
    /// again later.
    /// </summary>
    public void Check()
    {
        scenarioManager = Singleton<ScenarioManager>.Instance;

        foreach (var command in commands)
        {
            // Needs currentSession to be set when this object wakes.
            if (scenarioManager.currentSession.GetState(command.key) == command.value)
            {
                command.unityEvent?.Invoke();
            }
        }
    }
}
