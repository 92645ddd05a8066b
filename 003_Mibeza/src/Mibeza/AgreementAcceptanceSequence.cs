using System.Collections;
using Mibeza.UI;
using Mibeza.Utility;
using UnityEngine;

namespace Mibeza
{
    /// <summary>
    /// Asks the user to accept an agreement (the EULA, say) unless they already have. The text
    /// comes from localisation (localeKey + "/header" and "/text") or from the data sharing
    /// agreement of the user's class or licence. A mandatory agreement offers only "accept". The
    /// answer is stored on the user profile (and session) like SetAgreementNode does.
    /// </summary>
    public class AgreementAcceptanceSequence : Sequence
    {
        public enum Source
        {
            Localisation,
            DataSharing
        }

        [SerializeField] private DialogUI dialogUI;

        private Source source;
        private string agreementKey;
        private bool mandatory;
        private string localeKey;

        public void SetOptions(Source source, string agreementKey, bool mandatory, string localeKey)
        {
            this.source = source;
            this.agreementKey = agreementKey;
            this.mandatory = mandatory;
            this.localeKey = localeKey;
        }

        public override bool ShouldSkip()
        {
            var profile = Singleton<UserProfileManager>.Instance.userProfile;
            if (profile.UserHasAgreedTo(agreementKey))
                return true;

            // No data sharing agreement to ask about.
            return source == Source.DataSharing && !profile.userSessionConfig.dataSharing.enableDataSharing;
        }

        protected override IEnumerator TimelineCR()
        {
            var profile = Singleton<UserProfileManager>.Instance.userProfile;
            string title = Localisation.GetText(localeKey + "/header");
            string text = Localisation.GetText(localeKey + "/text");
            bool mustAccept = mandatory;

            if (source == Source.DataSharing)
            {
                var dataSharing = profile.userSessionConfig.dataSharing;
                text = string.IsNullOrEmpty(dataSharing.agreementUrl)
                    ? dataSharing.agreementText
                    : dataSharing.agreementText + "\n" + dataSharing.agreementUrl;
                mustAccept = mandatory || dataSharing.mandatory;
            }

            dialogUI.Populate(title, text, Localisation.GetText("YES"), mustAccept ? null : Localisation.GetText("NO"));
            yield return dialogUI.RunCR();

            bool accepted = dialogUI.SelectedOption == 0;
            profile.UserSubmitResponseToAgreement(agreementKey, accepted);

            var currentSession = Singleton<ScenarioManager>.Instance.currentSession;
            currentSession?.SetState(agreementKey, accepted ? "true" : "false");
            Singleton<UserProfileManager>.Instance.Save(true);

            if (currentSession != null && accepted)
                ReportingManager.Handler?.PostEvent(ReportingEvents.Verbs.Accepted, agreementKey, null);
        }
    }
}
