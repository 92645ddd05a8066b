using System.Collections.Generic;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// A scene object that script triggers and directions address by name. Targets register when
    /// enabled and stay registered while disabled, until destroyed; Rescan picks up active targets
    /// whose OnEnable override did not register them. Names are read at lookup time, so a name that
    /// changes (e.g. with the embodied avatar) is found under its current value.
    /// </summary>
    public class ScriptTarget : MonoBehaviour, IScriptTarget
    {
        public static List<ScriptTarget> targets = new List<ScriptTarget>();

        /// <summary>
        /// The most recently registered live target with this name, or null.
        /// </summary>
        public static ScriptTarget Find(string name)
        {
            for (int i = targets.Count - 1; i >= 0; i--)
            {
                ScriptTarget target = targets[i];
                if (target != null && target.GetName() == name)
                {
                    return target;
                }
            }
            return null;
        }

        /// <summary>
        /// Drops destroyed targets and registers every active target in the scene.
        /// </summary>
        public static void Rescan()
        {
            targets.RemoveAll(t => t == null);
            foreach (ScriptTarget target in FindObjectsOfType<ScriptTarget>())
            {
                Register(target);
            }
        }

        private static void Register(ScriptTarget target)
        {
            if (!targets.Contains(target))
            {
                targets.Add(target);
            }
        }

        public virtual string GetName()
        {
            return gameObject.name;
        }

        /// <summary>
        /// Receives a script command; targets that act on commands override this.
        /// </summary>
        public virtual void SetCommand(string command)
        {
            Debug.LogWarning("Script target " + GetName() + " does not handle commands: " + command);
        }

        public virtual void OnEnable()
        {
            Register(this);
        }

        public virtual void OnDestroy()
        {
            targets.Remove(this);
        }
    }
}
