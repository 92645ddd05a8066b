/*
 * Checks single rules of the program without starting it, each test building only the objects and
 * config it needs. The constructor and Dispose reset the engine loop, config and saved
 * preferences, so values one test writes are not read by the next. Tests that need time step
 * engine frames, mostly through RunUntil with a 100-frame limit, so that a stall fails the test
 * rather than blocking it.
 */
using System;
using System.Linq;
using System.Reflection;
using Mibeza;
using Mibeza.Audio;
using Mibeza.Avatars;
using Mibeza.Utility;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;
using Xunit;

public class RulesTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new instance for each test, so every test starts from a reset engine loop and
    /// config, with Debug output discarded.
    /// </summary>
    public RulesTests()
    {
        EngineLoop.Reset();
        UnityEngine.Debug.writer = System.IO.TextWriter.Null;
        ConfigManager.HardReset();
    }

    /// <summary>
    /// Clears the secure player prefs as well as config, so settings a test persisted are not
    /// loaded back by a later one.
    /// </summary>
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
        // Stored with a unit id; the check below expects this not to count as module m2 being
        // started.
        progress.Set("m2", "u1", 100);

        // Expected 50: relative 20 and 30 sum to 50, and the absolute 40 passed after them leaves
        // that total.
        Assert.Equal(50, session.PercentageComplete());
        Assert.Equal(50, progress.Get("m1"));
        Assert.True(progress.HasStarted("m1"));
        Assert.False(progress.HasCompleted("m1"));
        Assert.False(progress.HasStarted("m2"));

        // An absolute 100 checkpoint, then completing and copying again, is what the test expects
        // to mark m1 completed.
        session.PassCheckpoint("d", 100, true, PercentageType.Absolute);
        session.Complete();
        progress.SetFromSession(session);

        Assert.True(progress.HasCompleted("m1"));
    }

    /// <summary>
    /// destroyOnComplete is off so the sound's object survives and its State can still be read
    /// after it stops.
    /// </summary>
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
        // 4410 samples at 44100 Hz is 0.1 s, short enough for the queue to reach its second sound
        // within the frame limit.
        var clip = AudioClip.Create("beep", 4410, 1, 44100, false);
        AudioInstance first = Sound(clip), second = Sound(clip);
        new GameObject("queue").AddComponent<AudioQueue>().Add(first).Add(second);

        EngineLoop.Frame();

        Assert.Equal(AudioInstance.Status.Playing, first.State);
        Assert.Equal(AudioInstance.Status.Waiting, second.State);
        Assert.True(EngineLoop.RunUntil(() => second.State == AudioInstance.Status.Playing, 100));
        Assert.Equal(AudioInstance.Status.Stopped, first.State);

        // Stop stops the whole queue: what was left in it does not start.
        AudioInstance playing = Sound(clip), waiting = Sound(clip);
        var stopped = new GameObject("stopped").AddComponent<AudioQueue>().Add(playing).Add(waiting);
        EngineLoop.Frame();
        // Stopped one frame in, while the first sound plays; ten further frames show the waiting
        // one is not started.
        stopped.Stop();
        for (int i = 0; i < 10; i++)
            EngineLoop.Frame();
        Assert.Equal(AudioInstance.Status.Stopped, playing.State);
        Assert.Equal(AudioInstance.Status.Waiting, waiting.State);
    }

    [Fact]
    public void SeatsOfTheSameNameInTwoAreasAreEachFoundByTheirArea()
    {
        // A fresh GUID names the scene so its registration does not clash with another test's.
        string room = Guid.NewGuid().ToString("N");
        var seats = new System.Collections.Generic.List<AvatarSeat>();
        Addressables.RegisterScene(room, () =>
        {
            foreach (string area in new[] { "Front", "Back" })
            {
                var seat = new GameObject("Chair").AddComponent<AvatarSeat>();
                seat.seatingArea = new AvatarSeat.SeatingArea { SeatArea = area, SeatID = "Chair" };
                seats.Add(seat);
            }
        });
        var environment = new GameObject("environment").AddComponent<EnvironmentManager>();
        EngineLoop.SetSerializedField(environment, "holdingEnvironment", new GameObject("holding"));
        environment.StartCoroutine(environment.LoadEnvironment(new AssetReference(room)));

        // The environment loads in a coroutine, so frames are stepped until the Back seat can be
        // found.
        Assert.True(EngineLoop.RunUntil(() => environment.GetSeat("Chair", "Back") != null, 100));
        Assert.Same(seats[1], environment.GetSeat("Chair", "Back"));
        Assert.Same(seats[0], environment.GetSeat("Chair", "Front"));
        // With no area given, the Front seat, created first, is expected.
        Assert.Same(seats[0], environment.GetSeat("Chair"));
    }

    [Fact]
    public void WavFilesDecodeByTheirChannelsAndSampleFormat()
    {
        // Two stereo frames, three unsigned 8-bit samples of silence, one 32-bit float sample of 0.5.
        Assert.Equal(2, AudioUtility.ToAudioClip(Wav(2, 16, 1, new byte[] { 0, 64, 0, 192, 0, 64, 0, 192 })).samples);
        // 8-bit WAV samples are unsigned and centred on 128, so 128 decodes to 0; the stereo case
        // above has 8 bytes at 4 per frame, so 2 samples.
        var silence = new float[3];
        AudioUtility.ToAudioClip(Wav(1, 8, 1, new byte[] { 128, 128, 128 })).GetData(silence, 0);
        Assert.Equal(new float[3], silence);
        var half = new float[1];
        // Format 3 marks IEEE float data, so the four bytes of 0.5f read back as exactly 0.5.
        AudioUtility.ToAudioClip(Wav(1, 32, 3, BitConverter.GetBytes(0.5f))).GetData(half, 0);
        Assert.Equal(0.5f, half[0]);
    }

    /// <summary>
    /// Writes a 44-byte header before the data, at 16000 Hz; for stereo 16-bit the byte rate is
    /// 16000 × 2 × 16 / 8 = 64000 and the block align 4.
    /// </summary>
    static byte[] Wav(short channels, short bits, short format, byte[] data)
    {
        var wav = new System.IO.MemoryStream();
        var writer = new System.IO.BinaryWriter(wav);
        writer.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
        // Counts the 36 bytes after this field that precede the data: WAVE (4), the fmt chunk with
        // its header (24) and the data header (8).
        writer.Write(36 + data.Length);
        writer.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
        writer.Write(16);
        writer.Write(format);
        writer.Write(channels);
        writer.Write(16000);
        writer.Write(16000 * channels * bits / 8);
        writer.Write((short)(channels * bits / 8));
        writer.Write(bits);
        writer.Write(System.Text.Encoding.ASCII.GetBytes("data"));
        writer.Write(data.Length);
        writer.Write(data);
        return wav.ToArray();
    }

    [Fact]
    public void ConfigJsonKeepsNestedKeysInOrderAndReadsNumbersWhateverTheCulture()
    {
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        // German culture uses a comma as decimal mark, so the "0.5" below must be parsed
        // independently of culture.
        System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
        try
        {
            // The nested keys are read back joined by slashes, and the null value does not stop
            // the key after it from loading.
            ConfigManager.FromJson(ConfigManager.Layer.Volatile, "{\"audio\": {\"mixer\": {\"voices\": \"0.5\"}}, \"unset\": null, \"after\": \"1\"}");
            Assert.Equal(0.5f, ConfigManager.GetNumber("audio/mixer/voices"));
            Assert.Equal("1", ConfigManager.Get("after"));
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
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
        // Kept inactive so that, under Unity's rules, the component does not wake before font and
        // ballsHolder are assigned.
        host.SetActive(false);
        var letters = host.AddComponent<LetterPressingSequence>();
        letters.font = font;
        letters.ballsHolder = holder;
        UnityEngine.Random.InitState(7);

        // Each call's letters are read as the run-th child of every slot, giving one six-letter
        // string per call, e.g. CAFBED.
        var orders = Enumerable.Range(0, 3).Select(run =>
        {
            letters.CreateLetters("ABCDEF");
            return string.Concat(Enumerable.Range(0, 6).Select(i => holder.GetChild(i).GetChild(run).name));
        }).ToList();

        // Sorting each string must give ABCDEF, so every letter appears once; at least one order
        // must differ to show a shuffle.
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
        // Emptying the persistent layer and reloading it leaves that layer with only what
        // ApplySettings saved.
        ConfigManager.Reset(ConfigManager.Layer.Persistent);
        ConfigManager.LoadPersistent();
    }

    [Fact]
    public void PersonalDeviceSavesSettingsSharedDeviceKeepsThemForTheRun()
    {
        // In shared mode only the usage mode is expected to persist; French stays readable for the
        // run from the other layers.
        Apply("shared1");

        Assert.Equal("shared1", ConfigManager.Get("privacy/usageMode", null, ConfigManager.Layer.Persistent));
        Assert.Null(ConfigManager.Get("languageCode", null, ConfigManager.Layer.Persistent));
        Assert.Null(ConfigManager.Get("privacy/voiceRecognition", null, ConfigManager.Layer.Persistent));
        Assert.Equal("fr", ConfigManager.Get("languageCode"));

        // Hard reset between the runs so shared-mode values do not carry into personal mode.
        ConfigManager.HardReset();
        Apply("personal");

        Assert.Equal("fr", ConfigManager.Get("languageCode", null, ConfigManager.Layer.Persistent));
        Assert.True(bool.Parse(ConfigManager.Get("privacy/voiceRecognition", null, ConfigManager.Layer.Persistent)));
        Assert.Equal(ConfigManager.Get("defaultMicrophone"), ConfigManager.Get("defaultMicrophone", null, ConfigManager.Layer.Persistent));
    }
}
