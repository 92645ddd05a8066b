using System;
using System.Linq;
using System.Reflection;
using Mibeza;
using Mibeza.Audio;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class RulesTests : IDisposable
{
    public RulesTests()
    {
        EngineLoop.Reset();
        UnityEngine.Debug.writer = System.IO.TextWriter.Null;
        ConfigManager.HardReset();
    }

    public void Dispose()
    {
        ConfigManager.HardReset();
        SecurePlayerPrefs.DeleteAll();
        SecurePlayerPrefs.Save();
    }

    [Fact]
    public void SessionAddsRelativeRaisesToAbsoluteAndModuleReadsBackWithoutUnit()
    {
        var session = new Session { scenarioID = "m1" };
        session.PassCheckpoint("a", 20, true, PercentageType.Relative);
        session.PassCheckpoint("b", 30, true, PercentageType.Relative);
        session.PassCheckpoint("c", 40, true, PercentageType.Absolute);
        session.Complete();
        var progress = new ModuleProgression();
        progress.SetFromSession(session);
        progress.Set("m2", "u1", 100);

        Assert.Equal(50, session.PercentageComplete());
        Assert.Equal(50, progress.Get("m1"));
        Assert.True(progress.HasStarted("m1"));
        Assert.False(progress.HasCompleted("m1"));
        Assert.False(progress.HasStarted("m2"));

        session.PassCheckpoint("d", 100, true, PercentageType.Absolute);
        session.Complete();
        progress.SetFromSession(session);

        Assert.True(progress.HasCompleted("m1"));
    }

    static AudioInstance Sound(AudioClip clip)
    {
        var go = new GameObject("sound");
        var source = go.AddComponent<AudioSource>();
        source.clip = clip;
        var sound = go.AddComponent<AudioInstance>();
        sound.audioSource = source;
        sound.destroyOnComplete = false;
        return sound;
    }

    [Fact]
    public void AudioQueuePlaysItsHeadAndMovesOnWhenItStops()
    {
        var clip = AudioClip.Create("beep", 4410, 1, 44100, false);
        AudioInstance first = Sound(clip), second = Sound(clip);
        new GameObject("queue").AddComponent<AudioQueue>().Add(first).Add(second);

        EngineLoop.Frame();

        Assert.Equal(AudioInstance.Status.Playing, first.State);
        Assert.Equal(AudioInstance.Status.Waiting, second.State);
        Assert.True(EngineLoop.RunUntil(() => second.State == AudioInstance.Status.Playing, 100));
        Assert.Equal(AudioInstance.Status.Stopped, first.State);
    }

    [Fact]
    public void LettersGoOnePerSlotInShuffledOrder()
    {
        var font = new GameObject("font");
        var holder = new GameObject("balls").transform;
        foreach (char c in "ABCDEF")
        {
            var glyph = new GameObject(c.ToString());
            glyph.AddComponent<MeshCollider>();
            glyph.transform.parent = font.transform;
            var slot = new GameObject("slot");
            slot.AddComponent<Rigidbody>();
            slot.transform.parent = holder;
        }
        var host = new GameObject("letters");
        host.SetActive(false);
        var letters = host.AddComponent<LetterPressingSequence>();
        letters.font = font;
        letters.ballsHolder = holder;
        UnityEngine.Random.InitState(7);

        var orders = Enumerable.Range(0, 3).Select(run =>
        {
            letters.CreateLetters("ABCDEF");
            return string.Concat(Enumerable.Range(0, 6).Select(i => holder.GetChild(i).GetChild(run).name));
        }).ToList();

        Assert.All(orders, o => Assert.Equal("ABCDEF", string.Concat(o.OrderBy(c => c))));
        Assert.Contains(orders, o => o != "ABCDEF");
    }

    static void Apply(string usageMode)
    {
        new GameObject("mic").AddComponent<BSMicrophone>();
        var host = new GameObject("settings");
        host.SetActive(false);
        var menu = host.AddComponent<SettingsMenuUI>();
        var toggle = new GameObject("voice").AddComponent<Toggle>();
        toggle.isOn = true;
        var fields = new (string, object)[] { ("voiceToggle", toggle), ("usageMode", usageMode), ("languageCode", "fr") };
        foreach (var (name, value) in fields)
        {
            typeof(SettingsMenuUI).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(menu, value);
        }
        menu.ApplySettings();
        ConfigManager.Reset(ConfigManager.Layer.Persistent);
        ConfigManager.LoadPersistent();
    }

    [Fact]
    public void PersonalDeviceSavesSettingsSharedDeviceKeepsThemForTheRun()
    {
        Apply("shared1");

        Assert.Equal("shared1", ConfigManager.Get("privacy/usageMode", null, ConfigManager.Layer.Persistent));
        Assert.Null(ConfigManager.Get("languageCode", null, ConfigManager.Layer.Persistent));
        Assert.Null(ConfigManager.Get("privacy/voiceRecognition", null, ConfigManager.Layer.Persistent));
        Assert.Equal("fr", ConfigManager.Get("languageCode"));

        ConfigManager.HardReset();
        Apply("personal");

        Assert.Equal("fr", ConfigManager.Get("languageCode", null, ConfigManager.Layer.Persistent));
        Assert.True(bool.Parse(ConfigManager.Get("privacy/voiceRecognition", null, ConfigManager.Layer.Persistent)));
        Assert.Equal(ConfigManager.Get("defaultMicrophone"), ConfigManager.Get("defaultMicrophone", null, ConfigManager.Layer.Persistent));
    }
}
