using System;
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
        app.Do("click", "click Yes", "click Cancel");
        for (int i = 0; i < 30 && !app.Screen.Contains("[" + card + "]"); i++)
            app.Do("click >");
        Assert.Contains("[" + card + "]", app.Screen);
        return app.Do("click Start", "wait 8");
    }

    static string Answer(App app, string words)
    {
        Assert.Contains("[Start recording]", app.Screen);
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
        Assert.Matches(@"\d+ words", review);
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
