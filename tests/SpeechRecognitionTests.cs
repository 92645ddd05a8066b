/*
 * Feeds synthesised speech through the microphone path into the Azure recogniser and checks the
 * final result. The test expects exactly one final result, a completed listening state, the same
 * text raised as a processed phrase, and word timings in order within the audio. The WAV comes
 * from espeak-ng and is named in an environment variable set before the microphone component is
 * added. Each test instance uses its own temp file and resets the engine, config and variable in
 * Dispose.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using Mibeza;
using Mibeza.Utility;
using Mibeza.Voice;
using Microsoft.CognitiveServices.Speech;
using UnityEngine;
using Xunit;

public class SpeechRecognitionTests : IDisposable
{
    private readonly string wav = Path.Combine(Path.GetTempPath(), "speech-test-" + Guid.NewGuid().ToString("N") + ".wav");

    public SpeechRecognitionTests()
    {
        EngineLoop.Reset();
        UnityEngine.Debug.writer = TextWriter.Null;
        ConfigManager.HardReset();
        // Voice recognition is switched on and a speech key is set before any component is
        // created.
        ConfigManager.Set("privacy/voiceRecognition", "true");
        ConfigManager.Set("SpeechToText/apikey", "key-1");
    }

    public void Dispose()
    {
        EngineLoop.Reset();
        ConfigManager.HardReset();
        Environment.SetEnvironmentVariable("MIBEZA_MICROPHONE_WAV", null);
        File.Delete(wav);
    }

    private void Speak(string text)
    {
        try
        {
            // Starting an executable that is not installed throws Win32Exception, which is turned
            // into a test failure naming the package.
            using var espeak = Process.Start("espeak-ng", new[] { "-v", "en-us", "-w", wav, text });
            espeak.WaitForExit();
        }
        catch (System.ComponentModel.Win32Exception)
        {
            Assert.Fail("espeak-ng is not installed: this test needs the Debian package espeak-ng");
        }
        Assert.True(File.Exists(wav), "espeak-ng wrote no WAV");
    }

    [Fact]
    public void SpokenMicrophoneAudioGivesTimedFinalResult()
    {
        Speak("hello world");
        Environment.SetEnvironmentVariable("MIBEZA_MICROPHONE_WAV", wav);
        var go = new GameObject("speech");
        go.AddComponent<BSMicrophone>();
        var manager = go.AddComponent<AzureSpeechRecognitionManager>();
        // The language map is a private field, so reflection sets a single entry mapping language
        // code "*" to en-US.
        typeof(AzureSpeechRecognitionManager).GetField("voiceModels", BindingFlags.NonPublic | BindingFlags.Instance)
            .SetValue(manager, new[] { new LanguageModelMap { languageCode = "*", azureLanguageCode = "en-US" } });
        var finals = new List<SpeechRecognitionResult>();
        var phrases = new List<string>();
        manager.onFinalResultReceived += finals.Add;
        manager.PhraseProcessedEvent.AddListener(phrases.Add);
        var errors = new List<string>();
        Application.LogCallback onLog = (message, _, type) =>
        {
            if (type == LogType.Error)
                errors.Add(message);
        };
        Application.logMessageReceived += onLog;
        EngineLoop.Frame();

        manager.StartListening();
        // Each frame sleeps 2 ms, so 3000 frames give the recogniser at least about six seconds of
        // wall time to deliver a final result.
        EngineLoop.RunUntil(() =>
        {
            Thread.Sleep(2);
            return finals.Count > 0;
        }, 3000);
        manager.StopListening();
        Application.logMessageReceived -= onLog;

        Assert.True(finals.Count == 1, "final results: " + finals.Count + "; errors: " + string.Join("; ", errors));
        Assert.Equal(AzureSpeechRecognitionManager.ListeningState.Completed, manager.State);
        var result = finals[0];
        Assert.False(string.IsNullOrWhiteSpace(result.Text), "no words recognised");
        Assert.Equal(new[] { result.Text }, phrases);
        var words = result.GetWordTimingsFromBestResult();
        Assert.NotEmpty(words);
        float previous = 0f;
        foreach (var word in words)
        {
            // Start times may repeat but never go back, each word must have a positive length, and
            // the last word must end before 5 seconds.
            Assert.True(word.startTime >= previous && word.endTime > word.startTime, $"{word.text} at {word.startTime}-{word.endTime}");
            previous = word.startTime;
        }
        Assert.True(words[^1].endTime < 5f, "words end after the audio");
    }
}
