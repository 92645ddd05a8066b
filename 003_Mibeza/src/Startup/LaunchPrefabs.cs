/*
 * Builds the launch-path sequence prefabs in code. Each prefab gets its Sequence component, then
 * child views made by Views, and those views go into the sequence's fields, with private ones set
 * by name through Views.Set. Logo also registers the lobby scene under the key its environment
 * reference names. Licence reuses Keyboard and Spinner for code entry.
 */
using System;
using System.Collections;
using System.Reflection;
using Mibeza.Avatars;
using Mibeza.UI;
using TMPro;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Video;

namespace Mibeza.Startup
{
    /// <summary>
    /// The sequence prefabs of the launch path, each with the views that its code looks up or has
    /// serialized.
    /// </summary>
    public static class LaunchPrefabs
    {
        /// <summary>
        /// This fixed addressable key is used both as the logo's environment reference and as the
        /// key Lobby is registered under, so the two must stay equal.
        /// </summary>
        public const string LobbyEnvironment = "4c6f6262790000000000000000000001";

        public static GameObject Sequence<T>(string name) where T : Sequence
        {
            // Only adds the component; callers wire its fields afterwards.
            var prefab = Views.Prefab(name);
            prefab.AddComponent<T>();
            return prefab;
        }

        public static GameObject Logo()
        {
            var prefab = Views.Prefab("Logo");
            var logo = prefab.AddComponent<LogoSequence>();
            logo.video = Views.Add<VideoPlayer>(prefab.transform, "Video");
            // The mesh renderer sits on the same object as the video player.
            logo.videoMesh = logo.video.gameObject.AddComponent<MeshRenderer>();
            logo.versionText = Views.Text(prefab.transform, "Version");
            logo.environmentRef = new AssetReference(LobbyEnvironment);
            Views.Set(logo, "continueButton", Views.Button(prefab.transform, "Continue", "Continue"));
            Views.Set(logo, "tutorialPanel", Views.Dialog(prefab.transform, "Tutorial"));
            // Registering here pairs the scene builder with the reference set above, so the lobby
            // can be resolved once a logo prefab exists.
            Addressables.RegisterScene(LobbyEnvironment, Lobby);
            return prefab;
        }

        /// <summary>
        /// The lobby environment, where a unit without a staging of its own plays: the user's seat.
        /// </summary>
        static void Lobby()
        {
            // With worldPositionStays false, the seat keeps its local transform under the Lobby
            // root instead of being adjusted to hold its world position.
            new GameObject("UserSeat").AddComponent<AvatarSeat>().transform.SetParent(new GameObject("Lobby").transform, false);
        }

        public static GameObject InternetCheck()
        {
            var prefab = Sequence<InternetCheckSequence>("InternetCheck");
            var dialog = Views.Dialog(prefab.transform, "Offline", 2);
            // The header and text terms come first, followed by the two button labels.
            Views.Texts(dialog.transform, "dialog/noInternet/header", "dialog/noInternet/text", "RETRY", "CONTINUE");
            prefab.GetComponent<InternetCheckSequence>().dialogUI = dialog;
            return prefab;
        }

        public static GameObject Agreement()
        {
            var prefab = Sequence<AgreementAcceptanceSequence>("Agreement");
            Views.Set(prefab.GetComponent<AgreementAcceptanceSequence>(), "dialogUI", Views.Dialog(prefab.transform, "AgreementDialog"));
            return prefab;
        }

        public static GameObject Licence()
        {
            var prefab = Sequence<LicenseSequence>("Licence");
            var licence = prefab.GetComponent<LicenseSequence>();
            licence.codeEntryUI = Keyboard(prefab.transform, "CodeEntry", "dialog/codeEntry/header");
            Views.Set(licence, "statusDialog", Views.Dialog(prefab.transform, "Status"));
            Views.Set(licence, "spinner", Spinner(prefab.transform));
            return prefab;
        }

        /// <summary>
        /// The spinner shown while a code is checked.
        /// </summary>
        public static CanvasGroup Spinner(Transform parent)
        {
            var spinner = Views.Panel(parent, "Spinner", false);
            Views.Text(spinner.transform, "Text", Localisation.GetText("dialog/codeEntry/checking"));
            return spinner;
        }

        /// <summary>
        /// The on-screen keyboard for a code: one output of 4 to 8 characters, a key for each
        /// letter and digit, backspace, validate and cancel.
        /// </summary>
        public static KeyboardUI Keyboard(Transform parent, string name, string titleTerm)
        {
            var go = Views.Object(name, parent, false);
            go.AddComponent<CanvasGroup>();
            var keyboard = go.AddComponent<KeyboardUI>();
            Views.Text(go.transform, "Title", Localisation.GetText(titleTerm));
            // OutputConfig is a non-public type nested in KeyboardUI, so it is found and created
            // through reflection. If it is renamed or made public, GetNestedType returns null and
            // CreateInstance throws.
            Type configType = typeof(KeyboardUI).GetNestedType("OutputConfig", BindingFlags.NonPublic);
            var config = Activator.CreateInstance(configType);
            Views.Set(config, "output", Views.Text(go.transform, "Code"));
            Views.Set(config, "maxChar", 8);
            // The field wants a List of that unnamed type, so the list type is built with
            // MakeGenericType and filled through the non-generic IList.
            var configs = (IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(configType));
            configs.Add(config);
            Views.Set(keyboard, "outputConfigs", configs);
            var keys = Views.Object("Keys", go.transform).transform;
            // The loop makes 36 keys, A to Z then 0 to 9. Each key passes its own character to
            // KeyPressed.
            foreach (char c in "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789")
                Views.Button(keys, c.ToString(), c.ToString(), keyboard.KeyPressed, c.ToString());
            Views.Set(keyboard, "backspaceButton", Views.Button(go.transform, "Backspace", "Backspace", keyboard.Backspace));
            Views.Set(keyboard, "validateButton", Views.Button(go.transform, "Validate", "Validate", keyboard.Validate));
            Views.Set(keyboard, "cancelButton", Views.Button(go.transform, "Cancel", "Cancel", keyboard.Cancel));
            return keyboard;
        }
    }
}
