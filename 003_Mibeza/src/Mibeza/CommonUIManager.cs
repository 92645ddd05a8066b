/*
 * Spawns popup dialogs from prefabs chosen by UIType and parents them under one holder, through a
 * single Instance. Every Show call sets up the new dialog and wires its selection so that the
 * first pick hides it, clears the soft pause, runs the caller's hide callback with the chosen
 * option and destroys dialogs that have gone inactive. The overloads add a Selection or UserInput
 * component populated with the given inputs. Spawned dialogs, the last spawned one and the pause
 * flag are static and shared by every call.
 */
using System;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

using Mibeza.UI;

namespace Mibeza
{
    public class CommonUIManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first Awake only; Show looks prefabs up through it.
        /// </summary>
        public static CommonUIManager Instance = null;
        [System.Serializable]
        public class UIOptions
        {
            public UIType popupType;
            public GameObject dialogUIPrefab;
        }
        public struct PopupOptions
        {
            public string title;
            public string message;
            public string button1;
            public string button2;
            public string button3;

            /// <summary>
            /// Empty string used to mark a button that shouldn't appear.
            /// </summary>
            public const string DoNotShow = "";

            public PopupOptions(string title, string message, string button1 = "", string button2 = "", string button3 = "")
            {
                this.title = title;
                this.message = message;
                this.button1 = button1;
                this.button2 = button2;
                this.button3 = button3;
            }
        }
        public enum UIType
        {
            Selection,
            UserInput
        }

        [SerializeField] Transform holder;
        [SerializeField] List<UIOptions> uiOptions = new List<UIOptions>();
        /// <summary>
        /// Static and assigned only by the first instance's Awake.
        /// </summary>
        static PositionForUser positionForUser;
        /// <summary>
        /// The most recently spawned dialog; the overloads read it inside onInstantiate, and Hide
        /// acts on it.
        /// </summary>
        static DialogUI lastSpawnedDialogUIs;        
        /// <summary>
        /// Dialogs spawned so far; DestroyInactiveUIs removes the ones no longer active.
        /// </summary>
        private static List<DialogUI> currentDialogUIs = new List<DialogUI>();
        private static bool affectSoftPause = true;

        public void Awake()
        {
            // A second manager logs the error and leaves Instance and positionForUser as they are.
            if (Instance != null)
            {
                Debug.LogError("There should only be a single CommonUIManager");
                return;
            }
            Instance = this;
            positionForUser = GetComponent<PositionForUser>();            
        }

        public void Show(UIType popupType, PopupOptions popupOptions, Action onInstantiate = null, Action onShow = null, Action<int> onHide = null, bool hardPaused = false)
        {
            if (affectSoftPause)
            {
                AppSettings.SoftPaused = true;
            }
            // The prefab is the first uiOptions entry whose popupType matches, so each UIType
            // needs one entry.
            lastSpawnedDialogUIs = Instantiate(
                Instance.uiOptions.Find(x => x.popupType == popupType).dialogUIPrefab,
                holder
            ).GetComponent<DialogUI>();
            // onInstantiate runs before Populate and Show, which lets the overloads add their
            // inputs to the dialog first.
            onInstantiate?.Invoke();
            Populate(popupOptions.title, popupOptions.message, popupOptions.button1, popupOptions.button2, popupOptions.button3, onHide, hardPaused);                      
            lastSpawnedDialogUIs.Show(onShow);            
            currentDialogUIs.Add(lastSpawnedDialogUIs);
        }

        public SelectionUI Show(UIType popupType, PopupOptions popupOptions, string[] inputs, Action<int> onHide = null, Action onShow = null, Action<int> onSelected = null, bool hardPaused = false)
        {
            SelectionUI selectionUI = null;
            // The setup lambda runs synchronously inside Show, so selectionUI is already assigned
            // when it's returned.
            Show(popupType, popupOptions, () =>
            {
                selectionUI = lastSpawnedDialogUIs.GetComponent<SelectionUI>();
                selectionUI.Populate(inputs);
            }, onShow, onHide + onSelected, hardPaused);
            return selectionUI;
        }

        public UserInputUI Show(UIType popupType, PopupOptions popupOptions, string[] inputs, TMP_InputField.CharacterValidation[] inputValidation, Action<int> onHide = null, Action onShow = null, Action<int> onSelected = null, bool hardPaused = false)
        {
            UserInputUI userInputUI = null;
            Show(popupType, popupOptions, () =>
            {
                userInputUI = lastSpawnedDialogUIs.GetComponent<UserInputUI>();
                userInputUI.Populate(inputs, inputValidation);
            }, onShow, onHide + onSelected, hardPaused);
            return userInputUI;
        }

        private void Populate(string title, string message, string button1 = null, string button2 = null, string button3 = null, Action<int> onHide = null, bool hardPaused = false)
        {            
            positionForUser?.SetPosition();
            lastSpawnedDialogUIs.Populate(title, message, button1, button2, button3);
            // onSelection is cleared on the first pick so repeated presses cannot hide twice. The
            // hide callback reads the dialog captured here, so it acts on this dialog only.
            DialogUI dialogUI = lastSpawnedDialogUIs;
            dialogUI.onSelection = x =>
            {
                // A hard pause is lifted on the first pick, before the hide animation.
                if (hardPaused)
                {
                    MenuActions.SetHardPauseState(false, true);
                }
                dialogUI.onSelection = null;
                dialogUI.Hide(() =>
                {
                    if (affectSoftPause)
                    {
                        AppSettings.SoftPaused = false;
                    }
                    onHide?.Invoke(dialogUI.SelectedOption);
                    DestroyInactiveUIs();
                });
                if (affectSoftPause)
                {
                    AppSettings.SoftPaused = false;
                }
                affectSoftPause = true;
            };
        }

        public void Hide(Action onComplete = null)
        {
            if (lastSpawnedDialogUIs != null)
            {
                lastSpawnedDialogUIs.Hide(onComplete);
            }
            if (affectSoftPause)
            {
                AppSettings.SoftPaused = false;
            }            
            affectSoftPause = true;
        }

        private void DestroyInactiveUIs()
        {
            // Walking backwards keeps RemoveAt from shifting entries the loop hasn't reached yet.
            for (int i = currentDialogUIs.Count - 1; i >= 0; i--)
            {
                if (!currentDialogUIs[i].gameObject.activeInHierarchy)
                {
                    Destroy(currentDialogUIs[i].gameObject);
                    currentDialogUIs.RemoveAt(i);
                }
            }
        }
    }
}
