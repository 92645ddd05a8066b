/*
 * Plain data shapes named as requests, responses and bodies, covering login, devices, classes and
 * learners, submissions and reviews, uploads and user profiles. With a name-based JSON serializer,
 * each field name is its JSON key, so renaming a field changes the format. A key missing from the
 * JSON leaves its field at the default: null for strings and arrays, 0 for numbers and false for
 * flags.
 */
using System;

namespace Mibeza
{
    /// <summary>
    /// Unlike most structs here it lacks [Serializable], so Unity's serializer will not serialize
    /// it as a field inside another serialized type.
    /// </summary>
    public struct AddGuestToClassResponse
    {
        public string[] ids;
    }

    [Serializable]
    public struct AddLearnerRequest
    {
        public string classid;
        public string email;
        public string name;
    }

    [Serializable]
    public struct AddLearnerResponse
    {
        public string id;
    }

    [Serializable]
    public struct AddingClassRequest
    {
        public string name;
        public string content;
    }

    [Serializable]
    public struct AddingClassResponse
    {
        public string id;
    }

    [Serializable]
    public struct AppLoginResponse
    {
        public string type;
        public string sessionToken;
        public string user;
        public string userName;
        public string content;
        public string assignments;
        /// <summary>
        /// The @ escapes the C# keyword, so the field's name, and its key under name-based
        /// serializers, is class.
        /// </summary>
        public string @class;
        public string classLearner;
        public string name;
        public string account;
        public string accountName;
        public string[] modules;
        public string[] moduleSelection;
        /// <summary>
        /// DataSharing also appears in GetUserSessionConfigResponse, so changing that struct
        /// changes both shapes.
        /// </summary>
        public DataSharing dataSharing;
        public string locale;
        public string config;
    }

    [Serializable]
    public struct ClassDataResponse
    {
        public ClassLearner[] classLearners;
        public bool allowGuestJoin;
        public bool allowSelfRegistration;
        public string enrolmentKey;
    }

    [Serializable]
    public struct ClassEnrolResponse
    {
        public string classLearnerID;
    }

    [Serializable]
    public struct ClassLearner
    {
        public string id;
        public string displayName;
        public string email;
    }

    [Serializable]
    public struct CoachClass
    {
        public string id;
        public string name;
        public string content;
        public int learnerCount;
        public float completionRate;
    }

    [Serializable]
    public struct CreateGuestUserResponse
    {
        public string sessionToken;
        public string user;
        public string userName;
        public string content;
        public string classLearner;
        public string className;
        public string account;
    }

    [Serializable]
    public struct DataSharing
    {
        public string agreementID;
        public string agreementText;
        public bool anonymiseData;
        public bool enableDataSharing;
        public string agreementUrl;
        public bool mandatory;
    }

    [Serializable]
    public struct DeviceProvisionResponse
    {
        public int provisionSessionCount;
        public bool lowSessionWarning;
        /// <summary>
        /// The expiry is kept as the raw string; nothing here parses it into a date, and the same
        /// holds for the created fields below.
        /// </summary>
        public string provisionExpiry;
        public bool requireSettingsUpdate;
        public string deviceToken;
    }

    [Serializable]
    public struct DeviceUpgradeResponse
    {
        public string sessionToken;
    }

    [Serializable]
    public struct EditLearnerRequest
    {
        public string email;
        public string name;
    }

    [Serializable]
    public struct GetDeviceSettingsResponse
    {
        public string displayName;
        public string[] content;
        public string logoData;
        public string config;
    }

    [Serializable]
    public struct GetLearnerResponse
    {
        public string name;
        public string email;
        public LearnerSubmissions[] submissions;
    }

    [Serializable]
    public struct GetRegionData
    {
        public string url;
        public string apikey;
    }

    [Serializable]
    public struct GetUserProfileResponse
    {
        public string avatar;
        public string displayName;
        public string[] sessions;
        public bool completedOnboarding;
        /// <summary>
        /// Agreements come as an array of key/value pairs, not a map, so finding one means
        /// searching by agreementKey. The type does not stop duplicate keys.
        /// </summary>
        public KeyValueStringBoolean[] agreements;
    }

    [Serializable]
    public struct GetUserSessionConfigResponse
    {
        public string classLearnerId;
        public string className;
        public DataSharing dataSharing;
        public string[] moduleSelection;
    }

    [Serializable]
    public struct IssueReportResponse
    {
        public bool ok;
    }

    [Serializable]
    public struct KeyValueStringBoolean
    {
        public string agreementKey;
        public bool value;
    }

    [Serializable]
    public struct LearnerSubmissions
    {
        public string id;
        public string created;
        public string status;
    }

    [Serializable]
    public struct LearningRecords
    {
        public string id;
        public string name;
        public string email;
        public string status;
    }

    [Serializable]
    public struct MotionResponse
    {
        public string data;
    }

    [Serializable]
    public struct PINInputResponse
    {
        public string learnerRecord;
        public string content;
        public string accessToken;
    }

    [Serializable]
    public struct PostFilesDownloadRequestBody
    {
        public string type;
        public string path;
    }

    [Serializable]
    public struct PostSubmissionReview
    {
        /// <summary>
        /// Here scores is a plain string; this struct does not use SubmissionReviewScores.
        /// </summary>
        public string scores;
        public string notes;
    }

    [Serializable]
    public struct PutSubmissionBody
    {
        public string endUserId;
    }

    [Serializable]
    public struct RegisterUserResponse
    {
        public string userID;
    }

    [Serializable]
    public struct SendCoachLoginBody
    {
        public string email;
        public string password;
    }

    [Serializable]
    public struct SendCoachLoginResponse
    {
        public string name;
        public string accessToken;
    }

    [Serializable]
    public struct SendInviteBody
    {
        public string id;
    }

    /// <summary>
    /// Like AddGuestToClassResponse, this struct lacks [Serializable].
    /// </summary>
    public struct SessionPostResponse
    {
        public string serverRef;
    }

    [Serializable]
    public struct SubmissionResponse
    {
        public string avatar;
        public string content;
        public string created;
        public string[] reviews;
    }

    [Serializable]
    public struct SubmissionReviewCriteriaScores
    {
        public string criteriaName;
        public int score;
    }

    [Serializable]
    public struct SubmissionReviewResponse
    {
        public string creator;
        public string scores;
        public string notes;
    }

    [Serializable]
    public struct SubmissionReviewScores
    {
        /// <summary>
        /// Exactly three criterion slots: a review with more criteria has nowhere to put them, and
        /// a missing criterion reads as 0.
        /// </summary>
        public int criteria1;
        public int criteria2;
        public int criteria3;
    }

    [Serializable]
    public struct SubmissionV2Response
    {
        public string id;
    }

    [Serializable]
    public struct UploadResponse
    {
        public string url;
    }

    [Serializable]
    public struct UserDocument
    {
        public string id;
        public string name;
        public string created;
        public string userID;
        public string type;
        public string url;
    }
}
