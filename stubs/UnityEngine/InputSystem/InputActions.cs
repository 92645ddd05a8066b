// Stand-in for UnityEngine.InputSystem's actions (engine stand-in): no devices; actions keep their bindings' overrides, and raise their events when Press/Release (stand-in only) are called.
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    public struct InputBinding
    {
        public string overridePath { get; set; }
    }

    public class InputAction
    {
        readonly List<InputBinding> m_Bindings = new List<InputBinding>();
        object m_Value;
        int m_PressedFrame = -1;
        int m_ReleasedFrame = -1;

        public InputAction(string name = null, string binding = null)
        {
            this.name = name;
            if (binding != null)
            {
                // The binding text is dropped and only one empty binding is added, unlike Unity,
                // which keeps the given text as that binding's path.
                m_Bindings.Add(new InputBinding());
            }
        }

        public struct CallbackContext
        {
        }

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public string name { get; }
        public IReadOnlyList<InputBinding> bindings => m_Bindings;

        /// <summary>
        /// Enable and Disable do nothing in this stub, so Press and Release raise the events
        /// whether or not the action was enabled; in Unity a disabled action does not respond to
        /// its controls.
        /// </summary>
        public void Enable()
        {
        }

        public void Disable()
        {
        }

        public T ReadValue<T>() where T : struct
        {
            // A value of another type gives default here, unlike Unity, which throws when the
            // requested type does not match the control's value type.
            return m_Value is T value ? value : default;
        }

        public bool WasPressedThisFrame()
        {
            return m_PressedFrame == Time.frameCount;
        }

        public bool WasReleasedThisFrame()
        {
            return m_ReleasedFrame == Time.frameCount;
        }

        public void ApplyBindingOverride(int bindingIndex, InputBinding bindingOverride)
        {
            InputBinding binding = m_Bindings[bindingIndex];
            binding.overridePath = bindingOverride.overridePath;
            m_Bindings[bindingIndex] = binding;
        }

        // Stand-in only: as if the bound control were actuated (value 1f unless given): raises started then performed.
        public void Press(object value = null)
        {
            m_Value = value ?? 1f;
            m_PressedFrame = Time.frameCount;
            started?.Invoke(new CallbackContext());
            performed?.Invoke(new CallbackContext());
        }

        // Stand-in only: as if the bound control were let go: the value goes back to default and canceled is raised.
        public void Release()
        {
            m_Value = null;
            m_ReleasedFrame = Time.frameCount;
            canceled?.Invoke(new CallbackContext());
        }
    }

    public class InputActionMap
    {
        readonly List<InputAction> m_Actions = new List<InputAction>();

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public string name { get; }
        public IReadOnlyList<InputAction> actions => m_Actions;

        public InputAction AddAction(string name, string binding = null)
        {
            InputAction action = new InputAction(name, binding);
            m_Actions.Add(action);
            return action;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            // Only names are matched here, unlike Unity, which also finds an action by its id.
            InputAction action = m_Actions.Find(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (action == null && throwIfNotFound)
            {
                throw new ArgumentException("No action '" + actionNameOrId + "' in map '" + name + "'");
            }
            return action;
        }

        public void Enable()
        {
            m_Actions.ForEach(a => a.Enable());
        }

        public void Disable()
        {
            m_Actions.ForEach(a => a.Disable());
        }
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> m_Maps = new List<InputActionMap>();

        public InputActionMap AddActionMap(string name)
        {
            InputActionMap map = new InputActionMap(name);
            m_Maps.Add(map);
            return map;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            InputActionMap map = m_Maps.Find(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound)
            {
                throw new ArgumentException("No action map '" + nameOrId + "' in asset '" + name + "'");
            }
            return map;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0)
            {
                return FindActionMap(actionNameOrId.Substring(0, slash), throwIfNotFound)?.FindAction(actionNameOrId.Substring(slash + 1), throwIfNotFound);
            }
            foreach (InputActionMap map in m_Maps)
            {
                InputAction action = map.FindAction(actionNameOrId);
                if (action != null)
                {
                    return action;
                }
            }
            return throwIfNotFound ? throw new ArgumentException("No action '" + actionNameOrId + "'") : null;
        }

        public string SaveBindingOverridesAsJson()
        {
            JArray list = new JArray();
            foreach (InputActionMap map in m_Maps)
            {
                foreach (InputAction action in map.actions)
                {
                    foreach (InputBinding binding in action.bindings)
                    {
                        if (!string.IsNullOrEmpty(binding.overridePath))
                        {
                            // Each entry's id is written empty here, unlike Unity, which writes
                            // the id of the binding that was overridden.
                            list.Add(new JObject { ["action"] = map.name + "/" + action.name, ["id"] = "", ["path"] = binding.overridePath, ["interactions"] = "", ["processors"] = "" });
                        }
                    }
                }
            }
            return list.Count == 0 ? "" : new JObject { ["bindings"] = list }.ToString(Newtonsoft.Json.Formatting.None);
        }

        public void LoadBindingOverridesFromJson(string json, bool removeExisting = true)
        {
            // The removeExisting argument is ignored, and each entry only overrides an action's
            // first binding, found by "map/action" name rather than by binding id as Unity does.
            foreach (JToken entry in (JArray)JObject.Parse(json)["bindings"] ?? new JArray())
            {
                InputAction action = FindAction((string)entry["action"] ?? "");
                if (action != null && action.bindings.Count > 0)
                {
                    action.ApplyBindingOverride(0, new InputBinding { overridePath = (string)entry["path"] });
                }
            }
        }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            InputActionReference reference = CreateInstance<InputActionReference>();
            reference.action = action;
            return reference;
        }
    }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public static class EnhancedTouchSupport
    {
    }
}
