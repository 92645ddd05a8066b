/*
 * Declares the request bodies, response shapes and relative endpoint paths for the backend API.
 * Each type pairs the public instance fields that form its JSON body with a static Url(), Uri() or
 * APICALL member that yields its path. Because that path member is static, a serializer writing an
 * instance sees only the body fields. Path builders join their arguments by plain concatenation or
 * interpolation, so callers must pass values already fit to appear in a URL. Types with no
 * instance fields exist only to name a path.
 */
using System;
using UnityEngine.Networking;

namespace Mibeza
{
    #region Device Auth
    /// <summary>
    /// Login-by-code body: serialized, it carries the code together with the device type and
    /// hardware identity.
    /// </summary>
    [Serializable]
    public struct AppLoginWithCodeRequest
    {
        public string code;
        public string deviceType;
        public string uniqueHardwareID;

        public static string Url() => "auth/app-login/code";
    }
    #endregion

    #region AppLogin
    /// <summary>
    /// Store-key login body; besides the key it sends the same device identity fields as the code
    /// login, plus module.
    /// </summary>
    [Serializable]
    public struct AppLoginWithStoreKey
    {
        public string storeKey;
        public string uniqueHardwareID;
        public string deviceType;

        // this is just in case the same store key is used for two different modules and generally seems like a good idea
        public string module;

        public static string Url() => "auth/app-login/integrator-store";
    }

    #endregion

    #region Guest Users
    [Serializable]
    public struct PostClassEnrol
    {
        // Key of class or private guest code.
        public string key;
        public string name;
        public string email;

        public static string Url(string classID) => "users/enrol";
    }

    /// <summary>
    /// Body listing users for the class; it is sent to the same classLearners path that
    /// CreateClassLearner builds.
    /// </summary>
    public struct AddGuestToClass
    {
        public string[] users;

        /// <summary>
        /// A classID of c1 gives classes/c1/classLearners.
        /// </summary>
        public static string Url(string classID) => "classes/" + classID + "/classLearners";
    }

    [Serializable]
    public struct CreateClassLearner
    {
        /// <summary>
        /// Builds the same path as AddGuestToClass.Url but carries no body fields of its own.
        /// </summary>
        public static string Url(string classID) => "classes/"+ classID + "/classLearners";
    }

    [Serializable]
    public struct GetClassData
    {
        /// <summary>
        /// A classID of c1 gives classes/c1, with no trailing segment.
        /// </summary>
        public static string Url(string classID) => "classes/" + classID;
    }

    /// <summary>
    /// Join-class body: the short code plus device identity, the class learner and the account.
    /// </summary>
    [Serializable]
    public struct PostJoinClass
    {
        public string code;
        public string deviceType;
        public string uniqueHardwareID;
        public string classLearner;
        public string account;

        public static string Url() => "shortCodes/joinClass";
    }

    public struct GetUserSessionConfigRequest
    {
        /// <summary>
        /// An id of u1 and a classLearnerId of cl2 give users/u1/sessionConfig?classLearner=cl2; a
        /// null classLearnerId concatenates as empty, leaving classLearner= with no value.
        /// </summary>
        public static string Url(string id, string classLearnerId) => "users/" + id + "/sessionConfig?classLearner="+ classLearnerId;
    }


    /// <summary>
    /// The pincode becomes the last path segment, so 1234 gives shortCodes/getRegion/1234.
    /// </summary>
    public struct GetRegionDataRequest
    {
        /// <summary>
        /// The pincode for the account
        /// </summary>
        /// <param name="pincode">The pincode string passed by the user</param>
        public static string Url(string pincode) => "shortCodes/getRegion/" + pincode;
    }

    /// <summary>
    /// Same three device fields as CreateGuestUserRequest; only the path differs, devices/upgrade
    /// instead of users/createGuest.
    /// </summary>
    [Serializable]
    public struct DeviceUpgradeRequest
    {
        public string deviceType;
        public string uniqueHardwareID;
        public string account;

        public static string Url() => "devices/upgrade";
    }

    [Serializable]
    public struct CreateGuestUserRequest
    {
        public string deviceType;
        public string uniqueHardwareID;
        public string account;

        public static string Url() => "users/createGuest";
    }
    #endregion

    #region Module Usage
    /// <summary>
    /// Usage upload body; data is a single string, so any structured payload must already be
    /// serialized into it before it is set.
    /// </summary>
    [Serializable]
    public struct SessionPost
    {
        /// <summary>
        /// Static, so it belongs to the type and never appears in the serialized body beside the
        /// instance fields.
        /// </summary>
        [NonSerialized]
        public static string APICALL = "session";
        public string apiKey;
        public string accountID;
        public string userID;
        public string data;
    }

    /// <summary>
    /// Issue report body tying a user and contact details to a session reference.
    /// </summary>
    [Serializable]
    public struct IssueReportRequest
    {
        [NonSerialized]
        public static string APICALL = "issueReport";
        public string apiKey;
        public string userID;
        public string email;
        public string name;
        public string sessionRef;
    }

    [Serializable]
    public struct RegisterUserRequest
    {
        [NonSerialized]
        public static string APICALL = "registerUser";
        public string apiKey;
        public string name;
        public string email;
        public string locale;
        public string accountID;
    }
    #endregion

    #region Deprecated
    /// <summary>
    /// Body with a single integer, the number of tokens consumed, posted to devices/provision.
    /// </summary>
    [Serializable]
    public struct ProvisionRequest
    {
        [NonSerialized]
        public static string APICALL = "devices/provision";
        public int tokensConsumed;
    }

    /// <summary>
    /// Carries no fields; only the static path.
    /// </summary>
    public struct GetDeviceSettingsRequest
    {
        [NonSerialized]
        public static string APICALL = "devices/settings";
    }
    #endregion

    #region User Profile
    [Serializable]
    public struct GetUserProfileRequest
    {
        /// <summary>
        /// An id of u1 gives users/u1/profile, the same path PostUserProfileRequest.Url builds.
        /// </summary>
        public static string Url(string id) => "users/" + id + "/profile";
    }

    /// <summary>
    /// Profile update body; it shares its path with the GET request, so only the HTTP method tells
    /// the two apart.
    /// </summary>
    [Serializable]
    public struct PostUserProfileRequest
    {
        public string avatar;
        public bool completedOnboarding;
        public string[] sessions;
        public KeyValueStringBoolean[] agreements;

        public static string Url(string id) => "users/" + id + "/profile";
    }
    #endregion

    #region LLM & Transcripts
    /// <summary>
    /// Transcript upload body; the audio travels inside the JSON as a base64 string next to the
    /// text transcript.
    /// </summary>
    [Serializable]
    public struct TranscriptRequest
    {
        [NonSerialized]
        public static string APICALL = "transcript";
        public string apiKey;
        public string contextID;
        public string transcript;
        public string audioBase64;
    }

    [Serializable]
    public struct UploadRequest
    {
        [NonSerialized]
        public static string APICALL = "upload";
    }

    /// <summary>
    /// Log upload body carrying free text with the app version and device type.
    /// </summary>
    [Serializable]
    public struct DebugTranscriptUpload
    {
        [NonSerialized]
        public static string APICALL = "logs";
        public string content;
        public string appVersion;
        public string deviceType;
    }

    /// <summary>
    /// Holds only the documents path; it has no instance fields to receive a response into.
    /// </summary>
    [Serializable]
    public struct GetUserDocumentsResponse
    {
        [NonSerialized]
        public static string APICALL = "documents";
    }


    /// <summary>
    /// The user id goes into the path, while only type is sent in the body.
    /// </summary>
    [Serializable]
    public struct PostUserSendMessage
    {
        public string type;
        public static string Url(string id) => "users/" + id + "/send-message";
    }

    [Serializable]
    public struct LLMActionRequest
    {
        public static string Url() => "llm/action";
    }

    [Serializable]
    public struct LLMFeedbackRequest
    {
        public static string Url() => "llm/feedback";
    }

    [Serializable]
    public struct LLMChatInitRequest
    {
        public static string Url() => "llm/chat";
    }

    /// <summary>
    /// A chatID of abc gives llm/chat/abc; the chat is first created through LLMChatInitRequest's
    /// llm/chat path.
    /// </summary>
    [Serializable]
    public struct LLMChatContinueRequest
    {
        public static string Url(string chatID) => "llm/chat/" + chatID;
    }

    [Serializable]
    public struct LLMConversationInitRequest
    {
        public static string Url() => "llm/conversation";
    }

    /// <summary>
    /// Appends the conversation ID to the llm/conversation path used to start a conversation.
    /// </summary>
    [Serializable]
    public struct LLMConversationReplyRequest
    {
        public static string Url(string conversationID) => "llm/conversation/" + conversationID;
    }

    [Serializable]
    public struct GetCustomisationFlatRequest
    {
        /// <summary>
        /// A customisationId of c9 and a locale of en give
        /// customisations/c9/app?lang=en&amp;target=client; the target query is always client.
        /// </summary>
        public static string Url(string customisationId, string locale) => $"customisations/{customisationId}/app?lang="+locale+"&target=client";
    }

    [Serializable]
    public struct GetCustomisationsRequest
    {
        /// <summary>
        /// The module ID is sent as the content query, so m1 gives customisations?content=m1.
        /// </summary>
        public static string Url(string moduleID) => $"customisations?content={moduleID}";
    }

    [Serializable]
    public struct GetClassAssignmentsRequest
    {
        /// <summary>
        /// A classID of c1 gives classes/v3/c1/assignments.
        /// </summary>
        public static string Url(string classID) => $"classes/v3/{classID}/assignments";
    }

    [Serializable]
    public struct GetCourseRequest
    {
        public static string Url() => $"courses";
    }

    [Serializable]
    public struct PostSubmission
    {
        /// <summary>
        /// A locale of en gives submissions?lang=en.
        /// </summary>
        public static string Url(string locale) => $"submissions?lang={locale}";
    }

    [Serializable]
    public struct PutSubmission
    {
        /// <summary>
        /// The bool is formatted by interpolation as True or False, so submissionId 42, submit true
        /// and locale en give submissions/42/?submit=True&amp;lang=en.
        /// </summary>
        public static string Url(string submissionId, bool submit, string locale) => $"submissions/{submissionId}/?submit={submit}&lang={locale}";
    }

    [Serializable]
    public struct PostFilesDownloadRequest
    {
        public static string Url() => $"files";
    }
    #endregion


    #region legacy
    /// <summary>
    /// Response shape whose classes array maps the JSON key classes onto CoachClass items.
    /// </summary>
    [Serializable]
    public class GetClassesResponse
    {
        public CoachClass[] classes;
    }

    [Serializable]
    public class GetClassesRequest
    {
        [NonSerialized]
        public static string APICALL = "classes";
    }

    /// <summary>
    /// Response shape for one class: its name, content and an array of learning records.
    /// </summary>
    [Serializable]
    public class GetClassResponse
    {
        public string name;
        public string content;
        public LearningRecords[] learningRecords;
    }

    [Serializable]
    public struct LearnerRequest
    {
        [NonSerialized]
        public static string APICALL = "learningRecords";
    }

    [Serializable]
    public struct SubmissionRequest
    {
        [NonSerialized]
        public static string APICALL = "submissions";
    }

    [Serializable]
    public struct SubmissionV2Request
    {
        public string avatar;

        /// <summary>
        /// A learnerRecordID of r1 gives learningRecords/r1/submissions/v2.
        /// </summary>
        public static string Uri(string learnerRecordID) => "learningRecords/"+ learnerRecordID + "/submissions/v2";
    }

    public struct PostSubmissionFileRequest
    {
        /// <summary>
        /// A submissionID of s1 gives submissions/s1/file; this builder is named Uri rather than
        /// Url.
        /// </summary>
        public static string Uri(string submissionID) => "submissions/"+ submissionID + "/file";
    }

    [Serializable]
    public struct SubmissionReviewRequest
    {
        [NonSerialized]
        public static string APICALL = "reviews";
    }

    [Serializable]
    public struct PINInputRequest
    {
        [NonSerialized]
        public static string APICALL = "inviteCodes";
    }

    [Serializable]
    public struct AudioRequest
    {
        [NonSerialized]
        public static string APICALL = "audio";
    }

    [Serializable]
    public struct MotionRequest
    {
        [NonSerialized]
        public static string APICALL = "motion";
    }

    [Serializable]
    public struct SendInviteRequest
    {
        [NonSerialized]
        public static string APICALL = "sendinvite";
    }

    [Serializable]
    public struct CoachLoginAuth
    {
        [NonSerialized]
        public static string APICALL = "authCoach";
    }

    [Serializable]
    public struct Key
    {
        [NonSerialized]
        public static string APIKEY = "YOUR_API_KEY";
    }
    #endregion
}
