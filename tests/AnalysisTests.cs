using System;
using System.IO;
using System.Linq;
using Mibeza;
using Mibeza.Startup;
using Mibeza.Utility;
using UnityEngine;
using Xunit;

/// <summary>
/// Recording and performance analysis as a user meets them in the demo units: an answer spoken
/// into the microphone, analysed, graded, retried and reviewed. Speech runs in real time; the
/// recogniser is inexact, so the tests check counts and flow rather than words.
/// </summary>
public class AnalysisTests
{
    const string LongAnswer = "please welcome david thank you all for coming";

    /// <summary>
    /// From Demo mode's content selection to the given card, then its Start.
    /// </summary>
    static string StartUnit(App app, string card)
    {
        ApplicationLauncher.Instance.skipOnboarding = true;
        app.Do("click", "click Yes", "click Cancel", "wait 2");
        app.Page(card);
        return Settle(app, "click Start");
    }

    /// <summary>
    /// Does the line, then waits while the unit loads and its staging loads the room and the cast.
    /// </summary>
    static string Settle(App app, string line)
    {
        app.Do(line);
        for (int i = 0; i < 30 && (!app.Screen.Contains("graph: demo-") || app.Screen.Contains("step: Staging")); i++)
            app.Do("wait 1");
        return app.Screen;
    }

    static string Answer(App app, string words)
    {
        app.Until("[Start recording]");
        app.Do("click Start recording", "wait 4");
        if (words != null)
            app.Do("say " + words);
        return app.Do("wait 1", "click Stop recording", "wait 5");
    }

    static ScoreCriteria Criterion(string id)
    {
        return Singleton<PerformanceAnalysisManager>.Instance.currentAnalysisUIConfig.GetScoreCriteriaByID(id);
    }

    [Fact]
    public void TwoTakesArePlayedBackAndCompared()
    {
        using var app = new App(1f);
        Assert.Contains("step: ChooseAvatar", StartUnit(app, "Record and play back"));
        Assert.Contains("Introduce yourself in one sentence.", Settle(app, "click Select"));
        var takes = ((RecordingNode)Singleton<StepSequencer>.Instance.currentGraph.nodes.Find(n => n.name == "FirstTake")).recordingData.recordingTakeData;

        Assert.Contains("step: SecondTake", Answer(app, "thank you all for coming"));
        string playback = Answer(app, "well i think so");
        Assert.Equal(new[] { "first", "second" }, takes.recordings.Select(t => t.id));
        Assert.All(takes.recordings, t => Assert.True(t.audioRecording.samples > 0 && t.analysisData.HasTranscript));

        Assert.Contains("step: Playback", playback);
        Assert.Contains("Your recording is playing back.", playback);
        string compared = app.Do("click Skip", "wait 4");
        string louder = takes.recordings.OrderByDescending(t => t.voiceRecording.GetAverageVolume()).First().id;
        Assert.Equal(louder, Singleton<ScenarioManager>.Instance.currentSession.GetState("takeIDHighestVolume"));
        Assert.Contains("Your " + louder + " take was the louder one.", compared);
    }

    [Fact]
    public void SpokenAnswerIsMeasuredGradedAndReviewed()
    {
        using var app = new App(1f);
        string recording = StartUnit(app, "Speech analysis");
        Assert.Contains("step: Answer", recording);
        Assert.Contains("Welcome your audience and thank them for coming.", recording);
        var meter = new GameObject("Meter").AddComponent<Meter>();

        string review = Answer(app, LongAnswer);

        // Voice metrics come from what the microphone heard.
        Assert.True(meter.loudest > 0, "the volume detector read nothing");
        Assert.True(meter.fastest > 0, "the speech rate stayed 0");
        Assert.True(Criterion("pitch").Completed && Criterion("volume").Completed);
        Assert.True(Criterion("speed").resultValue > 0);
        // Transcript metrics are counted from the recognised words.
        Assert.True(Criterion("words").Completed && Criterion("words").resultValue >= 5);
        foreach (string id in new[] { "fillers", "phrases", "names", "buckets" })
            Assert.True(Criterion(id).Completed, id + " was not counted");
        // On the desktop, eye contact and body language are never measured.
        Assert.False(Criterion("eyes").Completed || Criterion("body").Completed);
        // The phrase add-on gave a point to one of its sets.
        var session = Singleton<ScenarioManager>.Instance.currentSession;
        Assert.Equal(1, int.Parse(session.GetState("thanks")) + int.Parse(session.GetState("welcome")));

        // The review: a button per panel with its grade and statistic.
        Assert.Contains("step: Review", review);
        Assert.Contains("[Words]", review);
        Assert.Contains("[Pitch]", review);
        Assert.Contains("[Volume]", review);
        Assert.Contains("[Fillers]", review);
        Assert.Matches(@"\d+ words", review);
        Assert.Matches(@"You used \d+ filler words", review);
        string panel = app.Do("click Words", "wait 1");
        Assert.Contains("Word count", panel);
        Assert.DoesNotContain("[Volume]", panel);
        Assert.Contains("[Volume]", app.Do("click Back", "wait 1"));
        Assert.DoesNotContain("step: Review", app.Do("click Continue", "wait 2"));
    }

    [Fact]
    public void ShortOrSilentAnswersAreRetriedAndEachGradedOnItsOwn()
    {
        using var app = new App(1f);
        StartUnit(app, "Speech analysis");

        string retry = Answer(app, "yes no");
        Assert.Contains("step: Retry", retry);
        Assert.Contains("try again with at least five words", retry);
        Assert.True(Criterion("words").Completed && Criterion("words").resultValue < 5);

        // An empty transcript counts no words: the short answer's count is not kept.
        retry = Answer(app, null);
        Assert.Contains("step: Retry", retry);
        Assert.False(Criterion("words").Completed);

        Assert.Contains("step: Review", Answer(app, LongAnswer));
        Assert.True(Criterion("words").resultValue >= 5);
    }

    [Fact]
    public void TypedAnswerReplacesSpeechWhereVoiceInputIsOff()
    {
        using var app = new App();
        app.Do("SetConfig voiceAlternativeInput true");
        StartUnit(app, "Speech analysis");
        app.Until("[Start typing]");
        Assert.Contains("<field Answer: >", app.Do("click Start typing"));

        string review = app.Do("type " + LongAnswer, "click Submit", "wait 3");
        Assert.Contains("step: Review", review);
        Assert.Contains("8 words", review);
        Assert.Contains("[Pitch](off)", review);
        var answer = (RecordingNode)Singleton<StepSequencer>.Instance.currentGraph.nodes.Find(n => n.name == "Answer");
        Assert.Equal(LongAnswer, answer.recordingData.recordingTakeData.recordings.Single().analysisData.transcript);
    }

    [Fact]
    public void GazeOnAlexEndsItsWaitTheDoorsTimesOutAndEyeContactTakesTheDesktopBranch()
    {
        using var app = new App(1f);
        StartUnit(app, "Eye contact");
        // Alex and Sam sit in their seats, each with an eyes target; the view turned to Alex rests
        // on Alex's eyes, which ends the first wait long before its time-out.
        app.Until("step: LookAtDoor", 5);
        Assert.Equal(2, BSGazeTarget.gazeTargets.Count(t => t.id == "eyes" && t.transform.position.z > 1f));
        Assert.True(GazeTracking.SumGazeTimeForTargets("eyes") > 0);

        // Nobody looks at the door: the wait ends on its time-out.
        string graded = app.Do("wait 5");
        Assert.Contains("step: NotMeasured", graded);
        Assert.Contains("Eye contact is measured in VR only", graded);
        Assert.False(Criterion("eyes").Completed);
        Assert.Contains("step: ContentSelection", app.Do("click Continue", "wait 2"));

        // With head movement off in the accessibility settings, eye contact is passed over.
        app.Do("SetConfig mobility/headMovement false");
        StartUnit(app, "Eye contact");
        Assert.Contains("step: Good", app.Do("wait 19"));
    }

    [Fact]
    public void ConversationReportIsBuiltFromItsMetricsShownAndSubmitted()
    {
        using var app = new App(1f);
        Converse(app);

        string report = app.Do("click Leave the conversation", "wait 10");
        Assert.Contains("step: Report", report);
        var submitted = Singleton<ReportManager>.Instance.report;
        Assert.Contains("Report: ", report);
        Assert.Contains("[Speaking pace]", report);
        Assert.Contains("[Filler words]", report);
        var pace = submitted.sections[0].assessments.First(a => a.title == "Speaking pace");
        Assert.Contains(pace.gradeText, report);

        string panel = app.Do("click Speaking pace", "wait 1");
        Assert.Contains(pace.feedback, panel);
        Assert.Contains("[Filler words]", app.Do("click Back", "wait 1"));
        Assert.Contains("You used 1 filler words: basically.", app.Do("click Filler words", "wait 1"));

        app.Do("click Back", "wait 1", "click Continue", "wait 3");
        Assert.Matches("\"submitted\": *true", File.ReadAllText(Directory.GetFiles(Environment.GetEnvironmentVariable("MIBEZA_DATA_PATH"), submitted.id + "*", SearchOption.AllDirectories).Single()));
    }

    [Fact]
    public void RefusedSubmissionShowsTheErrorAndLeaves()
    {
        using var app = new App(1f);
        Converse(app);
        app.Do("click Leave the conversation");
        ConfigManager.Set("LMS/endpoint", "http://127.0.0.1:9");

        string refused = app.Do("wait 10");
        Assert.Contains("step: Report", refused);
        Assert.Contains("Your report could not be made.", refused);
        Assert.Contains("Failed to post submission", string.Join("\n", app.Log));
        Assert.Contains("step: ContentSelection", app.Do("click Continue", "wait 3"));
    }

    /// <summary>
    /// The spoken conversation with the avatar of the first scenario, one turn said.
    /// </summary>
    static void Converse(App app)
    {
        StartUnit(app, "Conversation practice");
        app.Do("click Select", "wait 3");
        Settle(app, "click Choose");
        for (int i = 0; i < 20 && !app.Screen.Contains("[Speak]\n"); i++)
            app.Do("wait 1");
        app.Do("click Speak", "wait 1", "say we basically agree thank you", "wait 1", "click Stop", "wait 8");
    }

    /// <summary>
    /// Keeps the loudest level the volume detector read and the fastest speech rate.
    /// </summary>
    class Meter : MonoBehaviour
    {
        public float loudest;
        public int fastest;

        void Update()
        {
            loudest = System.Math.Max(loudest, Singleton<VolumeDetector>.Instance.CurrentValue);
            fastest = System.Math.Max(fastest, FindObjectOfType<SpeechRateDetection>().CurrentSpeechRate);
        }
    }
}
