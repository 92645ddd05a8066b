using System;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Events;

// A universal mapping of command strings to Unity events in the inspector.

// Designed for low speed input such as commands coming from script responses (such as pass/fail logic that we don't want to expose)
// or UIs that are tied together in a chain of components (such as Mause Enter Exit which may behind a UI Button which may be behind a
// collider Mouse Enter Exit).

namespace Mibeza
{
   
    [Serializable]
    public class StringUnityEventPair
    {
        public string command;
        public UnityEvent unityEvent;
    }

        
    public class ScriptTargetCommandsToUnityEvents : ScriptTarget
    {
        [SerializeField]
        private string scriptTargetID;

        [SerializeField]
        private StringUnityEventPair[] commands;

        public override string GetName()
        {
            // A null or empty ID falls back to the object name.
            return string.IsNullOrEmpty(scriptTargetID) ? gameObject.name : scriptTargetID;
        }

        // Commands fired from ScriptCommand.RunOnTargetLocalOnly
        public override void SetCommand(string command)
        {
            // Every pair whose command matches fires, so duplicate entries all run in order.
            foreach (var commandPair in commands)
            {
                if (command == commandPair.command)
                {
                    commandPair.unityEvent?.Invoke();
                }
            }
        }
       
    }
}
