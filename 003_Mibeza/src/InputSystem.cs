/*
 * Configures the scene's InputSystemUIInputModule and connects a keyboard action map to
 * CommandsCentre commands. SetupSystemComponent runs its work once, guarded by a static flag. It
 * sets repeat rates, detaches the module's own navigation and tracked-device actions, and attaches
 * point and click from the "UI" map. ToggleKeyboardControls(true) reads saved overrides from the
 * "keyboardActionsRebind" config value and merges them with the KeyboardControls defaults. It then
 * applies each path to its action in the "keyboardControls" map, hooks one command handler per
 * action, and enables the map.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Mibeza;
using Mibeza.Utility;
using Newtonsoft.Json;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityEngine.InputSystem.UI;
using UnityEngine.Serialization;

public class InputSystem
{
    private static InputSystemUIInputModule inputSystemUIInputModule;

    private static bool componentSetup = false;


    /// <summary>
    /// Sets up the UI input module's mouse actions and repeat rates
    /// </summary>
    public static void SetupSystemComponent()
    {
        
        // The static flag makes every call after the first a no-op for as long as it stays true.
        if (componentSetup)
        {
            return; //if already setup, exit
        }
        
        SetupMouseControls();
        
        
        // A held navigation input first repeats after 0.5 s, then every 0.1 s.
        GetInputSystemUIInputModule().moveRepeatDelay = 0.5f;
        GetInputSystemUIInputModule().moveRepeatRate = 0.1f;

        // Clearing these references stops the module from reading navigation, submit, cancel and
        // tracked-device input itself. Keyboard navigation instead goes through the
        // keyboardControls map handlers.
        GetInputSystemUIInputModule().xrTrackingOrigin = null;
        GetInputSystemUIInputModule().move = null;
        GetInputSystemUIInputModule().submit = null;
        GetInputSystemUIInputModule().cancel = null;
        GetInputSystemUIInputModule().trackedDevicePosition = null;
        GetInputSystemUIInputModule().trackedDeviceOrientation = null;

        componentSetup = true;
    }

    private static void SetupMouseControls()
    {
        // Point, middle click, right click and scroll wheel are cleared first. Only point and left
        // click are then reattached from the actions asset below.
        GetInputSystemUIInputModule().pointerBehavior = UIPointerBehavior.AllPointersAsIs;
        GetInputSystemUIInputModule().point = null;
        GetInputSystemUIInputModule().middleClick = null; 
        GetInputSystemUIInputModule().rightClick = null;
        GetInputSystemUIInputModule().scrollWheel = null;
        GetInputSystemUIInputModule().deselectOnBackgroundClick = true;
        GetInputSystemUIInputModule().cursorLockBehavior = InputSystemUIInputModule.CursorLockBehavior.OutsideScreen;

        // Any exception while looking up or assigning these actions is caught and only logged.
        try
        {
            var map = GetInputSystemUIInputModule().actionsAsset.FindActionMap(MouseControls.actionMapName);
            var point = map.FindAction(MouseControls.pointAction);
            var click = map.FindAction(MouseControls.clickAction);

            GetInputSystemUIInputModule().point = InputActionReference.Create(point);
            GetInputSystemUIInputModule().leftClick = InputActionReference.Create(click);
        }
        catch (Exception e)
        {
            Debug.LogError("Failed to setup mouse controls for InputSystemUIInputModule");
        }
    }

    /// <summary>
    /// Enabling rebuilds the bindings and handlers every time before turning the map on. Disabling
    /// only turns the map off and leaves the handlers attached; Bind keeps a later enable from
    /// doubling them.
    /// </summary>
    public static void ToggleKeyboardControls(bool enable)
    {
        if (enable)
        {
            InitKeyboardInputSystem();
            GetInputSystemUIInputModule().actionsAsset
                .FindActionMap(KeyboardControls.keyboardControlsActionMapName).Enable();    
        }
        else
        {
            GetInputSystemUIInputModule().actionsAsset
                .FindActionMap(KeyboardControls.keyboardControlsActionMapName).Disable();
        }
    }
    
    /// <summary>
    /// Lazily finds the first InputSystemUIInputModule in the scene. Unity's overloaded null check
    /// also treats a destroyed module as null, so it is looked up again on the next call.
    /// </summary>
    public static InputSystemUIInputModule GetInputSystemUIInputModule()
    {
        if (inputSystemUIInputModule == null)
        {
            inputSystemUIInputModule = GameObject.FindObjectOfType<InputSystemUIInputModule>();
        }

        return inputSystemUIInputModule;
    }

    private static void LoadKeyboardBindingOverridesFromJson(string rebinds) 
    {
        GetInputSystemUIInputModule().actionsAsset.LoadBindingOverridesFromJson(rebinds);
    }

    /// <summary>
    /// Starts from defaults so there is always a result. When the asset holds overrides, their JSON
    /// is parsed and ProcessOverrideBinding rebuilds the full default list with the overridden
    /// paths. The output therefore has one entry per KeyboardActions member, escaped for storage as
    /// text.
    /// </summary>
    public static string GetKeyboardBindingOverridesAsJson()
    {
        var keyboardControls = new KeyboardControls();
        keyboardControls.SetDefaultBindings();
        string jsonRebinds =
            GetInputSystemUIInputModule().actionsAsset.SaveBindingOverridesAsJson(); // Get rebinds as a JSON string.
        if (!string.IsNullOrEmpty(jsonRebinds))
        {
            keyboardControls = JsonUtility.FromJson<KeyboardControls>(jsonRebinds);
            keyboardControls.ProcessOverrideBinding(); // ADDS NEW BINDINGS IN CASE THEY ARE MISSING
        }
        return TextUtils.EscapeJSONString(JsonUtility.ToJson(keyboardControls)); // Save the rebinds as a JSON string.
    }
    
    private static void InitKeyboardInputSystem()
    {
        var keyboardControls = new KeyboardControls();
        // Init bindings with override bindings
        string jsonRebinds = TextUtils.UnescapeJSONString(ConfigManager.Get("keyboardActionsRebind", "")); 
        if (!string.IsNullOrEmpty(jsonRebinds))
        {
            try
            {
                // The overrides go onto the asset first, then the same JSON is parsed into
                // bindings. A failure in either step resets to defaults.
                LoadKeyboardBindingOverridesFromJson(jsonRebinds);
                keyboardControls = JsonUtility.FromJson<KeyboardControls>(jsonRebinds);
                keyboardControls.ProcessOverrideBinding(); // ADDS NEW BINDINGS IN CASE THEY ARE MISSING
            }
            catch (Exception e)
            {
                keyboardControls.SetDefaultBindings();
                Debug.LogError($"{e}, Current module: {ScenarioManager.Instance.CurrentScenario.ID}, " +
                               $"current graph: {StepSequencer.Instance.currentGraph.name}, " +
                               $"current step: {StepSequencer.Instance.CurrentStep.name}");
            }
        }
        else
        {
            // Init bindings with Default bindings
            keyboardControls.SetDefaultBindings();
        }
        
        // GetKeyboardBindingByActionName matches the lowercase enum name, so Next finds
        // "keyboardControls/next".
        Bind(InitAction(keyboardControls.GetKeyboardBindingByActionName(KeyboardControls.KeyboardActions.Next)), OnNext);
        Bind(InitAction(keyboardControls.GetKeyboardBindingByActionName(KeyboardControls.KeyboardActions.Cancel)), OnCancel);
        Bind(InitAction(keyboardControls.GetKeyboardBindingByActionName(KeyboardControls.KeyboardActions.Submit)), OnSubmit);
        Bind(InitAction(keyboardControls.GetKeyboardBindingByActionName(KeyboardControls.KeyboardActions.Pause)), OnPause);
        Bind(InitAction(keyboardControls.GetKeyboardBindingByActionName(KeyboardControls.KeyboardActions.ReadText)), OnReadText);
    }

    /// <summary>
    /// Each enable binds again: the handler is taken off first, so a key press runs its command once.
    /// </summary>
    private static void Bind(InputAction action, Action<InputAction.CallbackContext> handler)
    {
        action.performed -= handler;
        action.performed += handler;
    }

    /// <summary>
    /// Takes the part after the first slash ("keyboardControls/pause" gives "pause") and overrides
    /// binding index 0 of that action with the stored path. It returns the action for Bind.
    /// </summary>
    private static InputAction InitAction(KeyboardBinding keyboardBinding)
    {
        string actionName = keyboardBinding.action.Split('/')[1];
        GetInputSystemUIInputModule().actionsAsset
                .FindActionMap(KeyboardControls.keyboardControlsActionMapName).
            FindAction(actionName).ApplyBindingOverride(0, new InputBinding(){overridePath = keyboardBinding.path});
        return GetInputSystemUIInputModule().actionsAsset
            .FindActionMap(KeyboardControls.keyboardControlsActionMapName).FindAction(actionName);
    }

    private static void OnNext(InputAction.CallbackContext context)
    {
        CommandsCentre.InvokeCommand(Command.Next);
    }

    private static void OnCancel(InputAction.CallbackContext context)
    {
        CommandsCentre.InvokeCommand(Command.Cancel);
    }

    private static void OnSubmit(InputAction.CallbackContext context)
    {
        CommandsCentre.InvokeCommand(Command.Submit);
    }

    private static void OnPause(InputAction.CallbackContext context)
    {
        // Nothing happens without a current EventSystem. While a TMP_InputField is selected the
        // key is ignored, so typing the pause key into a text field does not pause.
        var eventSystem = EventSystem.current;
        if (eventSystem)
        {
            var currentButton = eventSystem.currentSelectedGameObject;
            if (currentButton && currentButton.GetComponent<TMP_InputField>())
            {
                return;
            }
            CommandsCentre.InvokeCommand(Command.Pause);     
        }
    }
    
    private static void OnReadText(InputAction.CallbackContext context)
    {
        CommandsCentre.InvokeCommand(Command.ReadText);
    }
}

[Serializable]
public class KeyboardBinding
{
    /// <summary>
    /// Action has the form "map/action", and path is a control path such as "&lt;Keyboard&gt;/p".
    /// The id, interactions and processors fields pass through JsonUtility and are not read by this
    /// code.
    /// </summary>
    public string action;
    public string id;
    public string path;
    public string interactions;
    public string processors;

    public KeyboardBinding(string action, string path, string id = null, string interactions = null,
        string processors = null)
    {
        this.action = action;
        this.path = path;
        this.id = id;
        this.interactions = interactions;
        this.processors = processors;
    }
}

[Serializable]
public class KeyboardControls
{
    public const string keyboardControlsActionMapName = "keyboardControls";
    
    public enum KeyboardActions
    {
        Next,
        Cancel,
        Submit,
        Pause,
        ReadText
    }
    public List<KeyboardBinding> bindings = new List<KeyboardBinding>();

    public KeyboardBinding GetKeyboardBindingByActionName(KeyboardActions action)
    {
        // Returns the first binding whose action contains the lowercase enum name, or null when
        // none does.
        return bindings.Find(x => x.action.Contains(action.ToString().ToLower()));
    }
    
    public void SetDefaultBindings()
    {
        bindings = GetDefaultBindings();
    }


    private List<KeyboardBinding> GetDefaultBindings()
    {
        return new List<KeyboardBinding>()
        {
            new KeyboardBinding($"{keyboardControlsActionMapName}/{KeyboardActions.Next.ToString().ToLower()}", "<Keyboard>/tab"),
            new KeyboardBinding($"{keyboardControlsActionMapName}/{KeyboardActions.Cancel.ToString().ToLower()}", "<Keyboard>/escape"),
            new KeyboardBinding($"{keyboardControlsActionMapName}/{KeyboardActions.Submit.ToString().ToLower()}", "<Keyboard>/enter"),
            new KeyboardBinding($"{keyboardControlsActionMapName}/{KeyboardActions.Pause.ToString().ToLower()}", "<Keyboard>/p"),
            new KeyboardBinding($"{keyboardControlsActionMapName}/{KeyboardActions.ReadText.ToString().ToLower()}", "<Keyboard>/r"),
        };
    }

    /// <summary>
    /// Each default entry takes the path of a loaded binding with exactly the same action string.
    /// The result is always the five defaults in default order, and unknown loaded actions are
    /// dropped. Example: loaded pause → "&lt;Keyboard&gt;/space" yields tab, escape, enter, space,
    /// r.
    /// </summary>
    public void ProcessOverrideBinding()
    {
        var defaultBindings = GetDefaultBindings();
        foreach (var binding in defaultBindings)
        {
            var overrideBinding = bindings.Find(x => x.action == binding.action);
            if (overrideBinding != null)
            {
                binding.path = overrideBinding.path;
            }
        }

        bindings = defaultBindings;
    }
}


/// <summary>
/// Map and action names that SetupMouseControls attaches to the module.
/// </summary>
public class MouseControls
{
    public const string actionMapName = "UI";
    public const string pointAction = "point";
    public const string clickAction = "click";
}
