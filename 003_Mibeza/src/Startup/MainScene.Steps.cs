using Mibeza.Animation;
using Mibeza.Audio;
using UnityEngine;
using UnityEditor.Events;
using UnityEngine.Audio;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Mibeza.Startup
{
    /// <summary>
    /// The scene objects that a module's steps reach: the animation manager that plays script
    /// sections, the camera director, gaze tracking and the captions surface.
    /// </summary>
    public static partial class MainScene
    {
        static partial void AddSteps(Transform root, Transform canvas)
        {
            if (!root.GetComponentInChildren<AnimationManager>(true))
                Views.Add<AnimationManager>(root, "AnimationManager");
            if (!root.GetComponentInChildren<GazeTracking>(true))
                Views.Add<GazeTracking>(root, "GazeTracking");
            Views.Add<CameraDirector>(root, "CameraDirector");
            var audio = root.GetComponentInChildren<AudioController>(true);
            MixerGroups(audio.mixer);
            if (audio.generalAudioBank == null)
                audio.generalAudioBank = UISoundsBank();
            Captions(canvas);
            Journal(root, canvas);
        }

        /// <summary>
        /// The desktop journal device: the menu's journal button opens it, and carries the count
        /// of unread articles; a reminder and the sound of a new article.
        /// </summary>
        static void Journal(Transform root, Transform canvas)
        {
            var pda = Views.Add<PDAManager>(root, "PDAManager");
            var button = canvas.Find("Menu/Items/journal");
            UnityEventTools.AddPersistentListener(button.GetComponent<Button>().onClick, pda.OpenJournalBrowser);
            var unread = Views.Object("Unread", button, false);
            Views.Set(pda, "unreadIndicator", unread);
            Views.Set(pda, "unreadCounter", Views.Text(unread.transform, "Count"));
            Views.Text(unread.transform, "Label", Localisation.GetText("journal/unread"));
            var reminder = Views.Text(canvas, "JournalReminder", Localisation.GetText("journal/reminder")).gameObject;
            reminder.SetActive(false);
            Views.Set(pda, "reminder", reminder);
            Views.Set(pda, "notificationSound", pda.gameObject.AddComponent<AudioSource>());
        }

        /// <summary>
        /// The audio mixer asset with its groups, each named as its exposed volume parameter
        /// (staging fades the environment group by name).
        /// </summary>
        static void MixerGroups(Mixer mixer)
        {
            if (mixer.audioMixer != null)
                return;
            mixer.audioMixer = new AudioMixer();
            mixer.Master = new AudioMixerGroup { name = "Master" };
            mixer.environmentGroup = new AudioMixerGroup { name = "Environmental" };
            mixer.ambienceGroup = new AudioMixerGroup { name = "Ambience" };
            mixer.largeReverbGroup = new AudioMixerGroup { name = "Large_Reverb" };
            mixer.smallReverbGroup = new AudioMixerGroup { name = "Small_Reverb" };
            mixer.uiGroup = new AudioMixerGroup { name = "UI" };
            mixer.voicesGroup = new AudioMixerGroup { name = "Voices" };
        }

        /// <summary>
        /// The general audio bank: each of the UI sounds (UISounds) a short blank clip.
        /// </summary>
        static AudioBank UISoundsBank()
        {
            var bank = ScriptableObject.CreateInstance<AudioBank>();
            var sounds = new System.Collections.Generic.List<Sound>();
            foreach (var field in typeof(UISounds).GetFields())
            {
                string name = (string)field.GetValue(null);
                if (!sounds.Exists(x => x.name == name))
                    sounds.Add(new Sound { name = name, clip = AudioClip.Create(name, 3200, 1, 16000, false) });
            }
            bank.sounds = sounds.ToArray();
            return bank;
        }

        /// <summary>
        /// The ScriptTarget "CaptionsUI": a background that is shown while a caption is up, with
        /// its text; and the captions font size setting that it listens to.
        /// </summary>
        static void Captions(Transform canvas)
        {
            var captions = Views.Add<CaptionsTarget>(canvas, "CaptionsUI");
            var background = Views.Add<Image>(captions.transform, "Background", false);
            Views.Set(captions, "captionBackground", background);
            Views.Set(captions, "textField", Views.Text(background.transform, "Text"));
            Views.Set(captions, "defaultFontSize", 36f);
            var fontSize = Views.Add<CaptionsFontSizeController>(canvas, "CaptionsFontSize", false);
            fontSize.OnCaptionsFontSizeMultiplierChanged = new UnityEvent<int>();
        }
    }
}
