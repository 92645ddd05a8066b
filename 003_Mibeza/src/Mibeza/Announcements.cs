/*
 * Turns UI events into spoken screen-reader clips when the "screenReader" config flag is on, and
 * does nothing when it is off. Each static method reads the screen-reader audio bank from
 * AudioController and the current I2 language code. It then finds the ScreenReaderManager in the
 * scene and asks it to play clips keyed by the localisation IDs below. The slide announcement
 * plays a UI sound instead.
 */
using Mibeza.Audio;
using UnityEngine;

namespace Mibeza
{
    public class Announcements
    {
        /// <summary>
        /// Each value maps to one of the six localisation IDs below. PlayAnnouncement plays nothing
        /// for a value outside them.
        /// </summary>
        public enum AnnouncementType
        {
            PopupAppear = 0,
            PopupClose = 1,
            SelectionButton = 2,
            SelectionText = 3,
            SelectionToggle = 4,
            SelectionClickToContinue = 5
        }

        public const string POPUP_APPEAR_LOCALISATION_ID = "announcements/popup/appeared";
        public const string POPUP_CLOSE_LOCALISATION_ID = "announcements/popup/closed";
        public const string SELECTION_BUTTON_LOCALISATION_ID = "announcements/selected/button";
        public const string SELECTION_TEXT_LOCALISATION_ID = "announcements/selected/textField";
        public const string SELECTION_TOGGLE_LOCALISATION_ID = "announcements/selected/toggle";
        public const string SELECTION_CLICK_TO_CONTINUE_LOCALISATION_ID = "announcements/selected/clickToContinue";

        /// <summary>
        /// Base keys for the avatar announcement. The gender, age and race keys get "/" and a value
        /// appended at call time.
        /// </summary>
        public const string SELECTED_AVATAR = "announcements/avatar/selected";
        public const string AVATAR_GENDER = "announcements/avatar/gender";
        public const string AVATAR_AGE = "announcements/avatar/age";
        public const string AVATAR_RACE = "announcements/avatar/race";

        /// <summary>
        /// Looks up the ScreenReaderManager with FindObjectOfType on every call, so one must exist
        /// in a loaded scene whenever the screen reader is enabled. Every case passes true as the
        /// final argument.
        /// </summary>
        public static void PlayAnnouncement(AnnouncementType announcementType)
        {
            if (ConfigManager.GetBool("screenReader", false))
            {
                var bank = AudioController.Instance.appScreenReaderBank;
                var languageCode = I2.Loc.LocalizationManager.CurrentLanguageCode;
                var screenReaderManager = Object.FindObjectOfType<ScreenReaderManager>();
                switch (announcementType)
                {
                    case AnnouncementType.PopupAppear:
                        screenReaderManager.RequestAudioClipPlay(bank, POPUP_APPEAR_LOCALISATION_ID, languageCode,
                            true);
                        break;
                    case AnnouncementType.PopupClose:
                        screenReaderManager.RequestAudioClipPlay(bank, POPUP_CLOSE_LOCALISATION_ID, languageCode, true);
                        break;
                    case AnnouncementType.SelectionButton:
                        screenReaderManager.RequestAudioClipPlay(bank, SELECTION_BUTTON_LOCALISATION_ID, languageCode,
                            true);
                        break;
                    case AnnouncementType.SelectionText:
                        screenReaderManager.RequestAudioClipPlay(bank, SELECTION_TEXT_LOCALISATION_ID, languageCode,
                            true);
                        break;
                    case AnnouncementType.SelectionToggle:
                        screenReaderManager.RequestAudioClipPlay(bank, SELECTION_TOGGLE_LOCALISATION_ID, languageCode,
                            true);
                        break;
                    case AnnouncementType.SelectionClickToContinue:
                        screenReaderManager.RequestAudioClipPlay(bank, SELECTION_CLICK_TO_CONTINUE_LOCALISATION_ID,
                            languageCode,
                            true);
                        break;
                }
            }
        }

        /// <summary>
        /// Queues four clips in order: the selected-avatar key with true as the last argument, then
        /// gender, age and race with false. Each detail key is the base plus "/" plus the raw
        /// argument, so gender "x" requests "announcements/avatar/gender/x". A matching clip must
        /// exist for every value callers pass.
        /// </summary>
        public static void PlayAvatarAnnouncement(string gender, string age, string race)
        {
            if (ConfigManager.GetBool("screenReader", false))
            {
                var bank = AudioController.Instance.appScreenReaderBank;
                var languageCode = I2.Loc.LocalizationManager.CurrentLanguageCode;
                var screenReaderManager = Object.FindObjectOfType<ScreenReaderManager>();
                screenReaderManager.RequestAudioClipPlay(bank, SELECTED_AVATAR, languageCode, true);
                screenReaderManager.RequestAudioClipPlay(bank, AVATAR_GENDER + "/" + gender, languageCode, false);
                screenReaderManager.RequestAudioClipPlay(bank, AVATAR_AGE + "/" + age, languageCode, false);
                screenReaderManager.RequestAudioClipPlay(bank, AVATAR_RACE + "/" + race, languageCode, false);
            }
        }

        /// <summary>
        /// Gated by the same flag, but plays the SlideNotification UI sound rather than a localised
        /// clip.
        /// </summary>
        public static void PlaySlideAnnouncement()
        {
            if (ConfigManager.GetBool("screenReader", false))
            {
                AudioController.Instance.PlayUI(UISounds.SlideNotification);
            }
        }
    }
}
