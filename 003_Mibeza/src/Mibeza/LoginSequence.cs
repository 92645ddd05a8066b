/*
 * Runs a login popup whose submit button is enabled only while the user name looks like an email
 * address and the password is not empty. Each submit sends both fields to the reporting handler's
 * SignIn. The coroutine waits on the inputComplete flag set by the button, then on a flag cleared
 * by the SignIn callback. It shows the error text on any result other than Ok and repeats until
 * sign-in succeeds, then hides the popup and logs the step.
 */
using System.Collections;
using System.Text.RegularExpressions;
using Mibeza.UI;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza
{
    public class LoginSequence : Sequence
    {
        [SerializeField] private PopupUI popupUI;
        [SerializeField] private CanvasGroup waitUI;
        [SerializeField] private TextMeshProUGUI errorMessage;

        [SerializeField] private TMP_InputField userNameField;
        [SerializeField] private TMP_InputField passwordField;
        [SerializeField] private Button submitButton;
        
        private bool inputComplete;

        public override void Start()
        {
            // Listeners are attached before base.Start runs.
            Init();
            base.Start();
        }

        public void Init()
        {
            submitButton.onClick.AddListener(OnSubmit);
            passwordField.onValueChanged.AddListener(ValidateInput);
            userNameField.onValueChanged.AddListener(ValidateInput);
        }
        
        public void ValidateInput(string s)
        {
            var regex = new Regex("^([\\w\\.\\-]+)@([\\w\\-]+)((\\.(\\w){2,3})+)$");
            submitButton.interactable = userNameField.text.Length > 0 && regex.Match(userNameField.text).Success && passwordField.text.Length > 0;
        }

        public void OnSubmit()
        {
            inputComplete = true;
        }
        
        public string GetContext()
        {
            return "";
        }

        // Scope of this sequence should only extend to the login field.
        // Upon the user clicking the login button, the popup sequence will end. 
        
        protected override IEnumerator TimelineCR()
        {
            AppSettings.HardPauseAllowed = false;

            errorMessage.enabled = false;

            waitUI.alpha = 0;

            string context = GetContext();
            
            // Show Dialog and wait for input
            yield return popupUI.ShowCR();
            bool loggedIn = false;
            while(!loggedIn)
            {
                inputComplete = false;
                // Recomputes the button from the current fields, since the previous attempt left
                // it disabled.
                ValidateInput("");  // Disable the login button from the start
                yield return new WaitWhile(() => inputComplete == false);

                errorMessage.enabled = false;

                // Start the call
                submitButton.interactable = false;
                // The fade tweens over 0.2 seconds and is not awaited.
                waitUI.DOFade(1, 0.2f);

                bool waitingForAPICall = true;
                ReportingManager.Handler.SignIn(userNameField.text, passwordField.text, context, res =>
                {
                    waitingForAPICall = false;
                    // Any result other than Ok counts as a failure; the fields keep their text for
                    // the next try.
                    if (res == IReporting.ResultCode.Ok)
                    {
                        // Done
                        loggedIn = true;
                    }
                    else
                    {
                        // Incorrect username or password
                        errorMessage.enabled = true;
                    }
                });
            
                yield return new WaitWhile(() => waitingForAPICall);

                waitUI.DOFade(0, 0.2f);
            }
            
            // Success
            yield return popupUI.HideCR();
            
            BSLogger.Log("Logged in", BSLogger.LogClassification.Step);
        }
    }
}
