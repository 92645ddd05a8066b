/*
 * Shows one modal system dialog at a time plus a separate timed notification, choosing the
 * DialogUI for each UIType from the inspector list. All of this runs on static state: the Instance
 * set in Awake, the current dialog, a delay timer, a notification timer and the affectSoftPause
 * flag. That flag decides whether dialogs set and clear AppSettings.SoftPaused. Show hides any
 * current dialog and fills the new one, then shows it at once or when Update's timer runs out. A
 * button press clears the pause flags, hides the dialog and passes the chosen index to the
 * caller's callback. Awake must run before any static call, since every call reads Instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Mibeza.UI;

namespace Mibeza
{
    public class SystemUIManager : MonoBehaviour
    {
		public static SystemUIManager Instance = null;
		/// <summary>
		/// Must hold an entry for every UIType that is shown. Find returns null for a missing type,
		/// and reading its dialogUI then throws.
		/// </summary>
		public List<UIOptions> uiOptions = new List<UIOptions>();

		public enum UIType
        {
            Standard,
            Loading,
            FitText,
		    Error,
			Notification
        }

        [System.Serializable]
        public class UIOptions
        {
            public UIType popupType;
            public DialogUI dialogUI;
        }

        public struct PopupOptions
        {
            public string title;
            public string message;
            public string button1;
            public string button2;
            public string button3;

            /// <summary>
            /// Used as the notification's empty title.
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

        private static float timer = 0f;
		private static float notificationTimer = 0f;
        private static float hideDelay = 0f;
        private static bool affectSoftPause = true;
        /// <summary>
        /// True from Show until the selection's hide callback clears the current dialog, including
        /// any delay before the dialog appears. Hide alone does not clear it.
        /// </summary>
        public static bool PopupShowing { get => currentDialogUI != null; }

        private static PositionForUser positionForUser;
        private static DialogUI currentDialogUI;
		private static DialogUI notificationDialogUI;

        public void Awake()
        {
            // A second manager logs an error and leaves the first one as Instance.
            if(Instance != null) 
            {
                Debug.LogError("There should only be a single SystemUIManager");
                return;
            }

            Instance = this;
            positionForUser = GetComponent<PositionForUser>();
        }

        public IEnumerator ShowCR(UIType popupType, PopupOptions popupOptions, float delay = 0, Action<int> callback = null, Action onCompleteShow = null, bool hardPaused = false)
        {
            Show(popupType, popupOptions, delay, callback, onCompleteShow, hardPaused);
            // Yields each frame until the current dialog is gone or no longer visible.
            while (currentDialogUI && currentDialogUI.visible) { yield return null; }
        }

        public static void Show(UIType popupType, PopupOptions popupOptions, float delay = 0, Action<int> callback = null, Action onCompleteShow = null, bool hardPaused = false)
        {
            // Soft pause is set after Hide, and only while affectSoftPause was true before Hide
            // reset it, so both delayed and immediate dialogs keep the soft pause.
            bool softPause = affectSoftPause;
            Hide();
            if (softPause) { AppSettings.SoftPaused = true; }

            currentDialogUI = Instance.uiOptions.Find(x => x.popupType == popupType).dialogUI;
            Populate(popupOptions.title, popupOptions.message, popupOptions.button1, popupOptions.button2, popupOptions.button3, callback, hardPaused);

            // For example, a delay of 2 stores 2 in timer, and Update shows the dialog once about
            // two seconds of frame time have passed. A negative delay leaves timer at or below
            // zero, so Update never shows that dialog.
            if (delay == 0)
            {
                currentDialogUI.Show(onCompleteShow);
            }

            timer = delay;
        }

        private static void Populate(string title, string message,
            string button1 = null,
            string button2 = null,
            string button3 = null,
            Action<int> callback = null, bool hardPaused = false
            )
        {
            positionForUser?.SetPosition();
            currentDialogUI.Populate(title, message, button1, button2, button3);
            // Clearing onSelection first makes further presses do nothing while the dialog hides.
            // The callback runs after currentDialogUI is set to null inside the hide callback, so
            // it can open another dialog.
            currentDialogUI.onSelection = (x) =>
            {
                if (hardPaused) { MenuActions.SetHardPauseState(false); }
                currentDialogUI.onSelection = null;
                Hide(() =>
                {
                    if (affectSoftPause) { AppSettings.SoftPaused = false; }
                    var selectedOption = currentDialogUI.SelectedOption;
                    currentDialogUI = null;
                    callback?.Invoke(selectedOption);
                });
            };
        }

		public static void ShowNotification(string message, float timeToShow)
		{
			// With affectSoftPause false, the next Show does not set SoftPaused and the next Hide
			// leaves it alone. That Hide then resets the flag to true.
			affectSoftPause = false;
            
			var popupOptions = new PopupOptions(PopupOptions.DoNotShow, message);
			var uiOptions = Instance.uiOptions.Find(x => x.popupType == UIType.Notification);

			positionForUser?.SetPosition();
			notificationDialogUI = uiOptions.dialogUI;
			notificationDialogUI.Populate(popupOptions.title, popupOptions.message, popupOptions.button1, popupOptions.button2, popupOptions.button3);
			notificationDialogUI.Show();
			notificationTimer = timeToShow;
		}

		/// <summary>
		/// Cancels a pending delayed show and hides the current dialog without invoking its
		/// selection callback.
		/// </summary>
		public static void Hide(Action onComplete = null)
        {
            timer = 0;
            if (currentDialogUI != null) { currentDialogUI.Hide(onComplete); }
            if (affectSoftPause) { AppSettings.SoftPaused = false; }
            affectSoftPause = true;
        }

        public void Update()
        {
            if (timer <= 0 && notificationTimer <= 0) return;

            // Sampled before the subtraction, so only a delay that was running this frame triggers
            // the delayed show.
            bool dialogTiming = timer > 0;
            timer -= Time.deltaTime;
            if (dialogTiming && timer <= 0)
            {
                currentDialogUI?.Show();
                timer = 0;
            }

            // This code runs whenever either timer is active. While only the dialog delay runs,
            // the notification is therefore hidden again on each frame.
            notificationTimer -= Time.deltaTime;
            if (notificationTimer <= 0)
            {
                notificationDialogUI?.Hide();
                notificationTimer = 0;
            }
        }
    }
}
