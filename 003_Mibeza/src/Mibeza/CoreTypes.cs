/*
 * Core enums, string constants and interfaces for the Mibeza namespace. They cover activity and
 * chat states, device and mode choices, and contracts for reporting sessions, hideable views,
 * selections, script targets, step navigation and transition effects. The interfaces only declare
 * calls. IReporting's session operations report their outcome through an Action<ResultCode>
 * callback rather than a return value, and several of those callbacks are optional.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Mibeza
{
    public enum Activity
    {
        LLMTriggered,
        RecordingSequenceEntered,
        RecordingVoiceStarted,
        RecordingVoiceEnded,
        WatchSequenceStarted,
        Ending,
        RecordingTypingStarted,
        RecordingTypingEnded,
        LLMConversationActionClicked,
        LLMConversationTerminateClicked,
        LLMConversationHelpMeClicked
    }

    public enum AgeGroup
    {
        Minor,
        YoungAdult,
        Adult,
        Elder,
        Other
    }

    public static class AgreementKeys
    {
        public const string EULA = "eula";
    }

    public enum AnalysisActionType
    {
        Start,
        Stop,
        StartOnRecording,
        Pause,
        Resume,
        ResumeOnRecording
    }

    public enum AvatarVersion
    {
        Legacy,
        V05
    }

    public enum CameraControlMode
    {
        None,
        Gyro,
        Drag,
        GyroAndDrag
    }

    public enum ChatState
    {
        Default,
        Record,
        Recording,
        Thinking,
        Speaking,
        Finishing,
        Typing
    }

    /// <summary>
    /// These are const, so their values are compiled into each caller; changing one requires the
    /// callers in other assemblies to be rebuilt.
    /// </summary>
    public static class CodeResponseTypes
    {
        public const string JoinClass = "joinClass";
        public const string RegisterDevice = "registerDevice";
        public const string UserLogin = "userLogin";
        public const string WebStream = "webStream";
        public const string PreJoinClass = "preJoinClass";
    }

    public enum ConversationActionType
    {
        Apicall,
        Record,
        HelpScreen,
        DynamicPlayer,
        ScriptedPlayer
    }

    /// <summary>
    /// Explicit numbers with gaps: Normal 0, OculusVR 1, WaveVR 2, SteamVR 20, AR 30. A value from
    /// 3 to 19 matches no member.
    /// </summary>
    public enum DeviceType
    {
        Normal = 0,
        OculusVR = 1,
        WaveVR = 2,
        SteamVR = 20,
        AR = 30
    }

    public enum ErrorButtonType
    {
        Checkpoint,
        LeaveUnit,
        QuitApp,
        Custom
    }

    public enum EvaluationType
    {
        Quiz,
        Questionnaire
    }

    public enum FileType
    {
        spreadsheet
    }

    /// <summary>
    /// Each _Negative member is its axis plus 3: RedX 1 to RedX_Negative 4, GreenY 2 to 5, BlueZ 3
    /// to 6. None is 0.
    /// </summary>
    public enum FollowVector
    {
        None = 0,
        RedX = 1,
        RedX_Negative = 4,
        GreenY = 2,
        GreenY_Negative = 5,
        BlueZ = 3,
        BlueZ_Negative = 6
    }

    public enum Gender
    {
        Male,
        Female,
        Other
    }

    public interface IHideable
    {
        /// <summary>
        /// Because onComplete defaults to null, each implementation has to handle a missing
        /// callback.
        /// </summary>
        void Show(Action onComplete = null);
        void Hide(Action onComplete = null);
        bool Visible { get; }
    }

    public interface IReporting
    {
        string Name();
        void SignIn(string name, string password, string context, Action<ResultCode> callback);
        void SignOut();
        void StartSession(string moduleID, Action<ResultCode> callback);
        void ResumeSession(string sessionID, Action<ResultCode> callback = null);
        void Checkpoint(string name, int completionPercentage, string saveState, Action<ResultCode> callback = null);
        void PostEvent(ReportingEvents.Verbs verbs, string subject, string meta, string customisation = null, Action<ResultCode> callback = null);
        void CompleteSession(string moduleID, Action<ResultCode> callback);
        void TerminateSession(string moduleID, Action<ResultCode> callback);
        string GetLastError();
        string GetCurrentSession();
        string GetCurrentUser();
        string GetCurrentUserName();
        void Update();
        void Flush(Action<ResultCode> callback = null);

        /// <summary>
        /// This enum is nested in the interface, which C# 8 and later allow. Ok is 0, so
        /// default(ResultCode) reads as Ok.
        /// </summary>
        public enum ResultCode
        {
            Ok,
            Fail
        }
    }

    public interface IReturnsSelection<T>
    {
        void OnSelection(Action<T> listener);
        void OnCancel(Action listener);
    }

    public interface IScriptTarget
    {
        string GetName();
        void SetCommand(string command);
    }

    public interface ISmartTextReceiver
    {
        void Set(string localeID);
        string GetName();
    }

    public interface IStepManager
    {
        /// <summary>
        /// A call made through this interface that omits port gets "exit" from this declaration,
        /// whatever default an implementing class declares.
        /// </summary>
        void OnExit(string port = "exit");
        void OnBack();
        void OnSkip();
    }

    /// <summary>
    /// Each method returns an IEnumerator. When implemented as an iterator, it does its work only
    /// as it is stepped, for example by Unity's StartCoroutine.
    /// </summary>
    public interface ITransitionFX
    {
        IEnumerator TransitionFXUp(float duration);
        IEnumerator TransitionFXDown(float duration);
    }

    public static class NodesConsts
    {
        public const string SCENE_ID_KEY = "sceneID";
    }

    public enum NormalizeMode
    {
        None,
        Single,
        Group
    }

    public enum OperationModes
    {
        Normal,
        Kiosk,
        Demo
    }

    /// <summary>
    /// MaxValues is 3, equal to the number of members before it.
    /// </summary>
    public enum PrivacyMode
    {
        Normal,
        Anonymous,
        Maximum,
        MaxValues
    }

    public enum RaceGroup
    {
        White,
        Black,
        Asian,
        Other
    }

    /// <summary>
    /// Declared order differs from numeric order: Manual 0, Full 1, Half 2, Quarter 4, x2 5, x4 6.
    /// The value 3 is unused.
    /// </summary>
    public enum TextureSizeType
    {
        Manual = 0,
        x4 = 6,
        x2 = 5,
        Full = 1,
        Half = 2,
        Quarter = 4
    }

    public enum TransitionType
    {
        Pelnetro,
        Fade
    }

    /// <summary>
    /// Obsolete members keep their explicit numbers 1, 2, 3 and 5, so the remaining values stay
    /// fixed. Naming an obsolete member in code raises a compiler warning with the message shown.
    /// </summary>
    public enum TriggerType
    {
        None = 0,
        [Obsolete("Please use JournalBank")]
        PDATrigger = 1,
        [Obsolete("Please use Slide Bank")]
        TVSlide = 2,
        [Obsolete("Please use Slide Bank")]
        TVMirror = 3,
        ScriptTarget = 4,
        [Obsolete("Please use Slide Bank")]
        MirrorClose = 5,
        SlideBank = 6,
        JournalBank = 7
    }
}
