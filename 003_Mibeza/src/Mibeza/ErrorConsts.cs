/*
 * Defines the string codes passed to the error handling manager and matched against ErrorBank
 * entries. TEST codes are test errors, EA codes concern audio, and E codes cover downloads,
 * connectivity, LLM conversations and version compatibility.
 */
namespace Mibeza
{
    /// <summary>
    /// Error codes used with the error handling manager and the error bank.
    /// </summary>
    public class ErrorConsts
    {
        public const string TEST_CHECKPOINT_ERROR = "TEST100";
        public const string TEST_LEAVE_ERROR = "TEST200";
        public const string TEST_QUIT_ERROR = "TEST300";
        public const string TEST_CUSTOM_ERROR = "TEST400";
        /// <summary>
        /// Reported by ErrorBank when a requested error ID has no entry.
        /// </summary>
        public const string ERROR_NOT_FOUND = "E900";
        public const string VOLUME_SET_FAIL = "EA001";
        public const string AUDIO_FATAL_FAIL = "EA002";
        /// <summary>
        /// Reported when the list of customisation digests fails to download.
        /// CUSTOMISATION_DOWNLOAD_FAIL covers the data of a single customisation instead.
        /// </summary>
        public const string CUSTOMISATIONS_DOWNLOAD_FAIL = "E001";
        public const string ROLEPLAY_DOWNLOAD_FAIL = "E002";
        public const string NO_INTERNET = "E003";
        public const string EVALUATION_REQUEST_FAIL = "E004";
        public const string CUSTOMISATION_DOWNLOAD_FAIL = "E005";
        public const string COURSE_UNAVAILABLE_UPDATE_REQUIRED = "E006";
        public const string COURSE_UNAVAILABLE_EMPTY = "E007";
        public const string LLM_CONVERSATION_REPLY_FAILED = "E008";
        public const string LLM_CONVERSATION_INIT_FAILED = "E009";
        public const string LLM_CONVERSATION_HELP_TIPS_FAILED = "E010";
        public const string TABUI_FAILED = "E012";
        /// <summary>
        /// Reported when a downloaded customisation requires a newer app bundle version than this
        /// build has.
        /// </summary>
        public const string CUSTOMISATION_INCOMPATIBLE_VERSION = "E014";
        public const string AVATAR_SELECTION_FAILED = "E013";
    }
}
