/*
 * Speaks the UI element that UINavigator has focused by loading WAV clips into a queue and playing
 * them one after another on the attached AudioSource. Invoke receives Cancel and ReadText commands
 * and acts only when the "screenReader" config flag is set. ReadText picks the text for each
 * element type and asks ScreenReaderHelpers for a prerecorded clip ID, then plays that clip from
 * the extracted bank folder. When no clip is found, it sends the text to a text-to-speech REST
 * endpoint, writes the returned audio under ScreenReader, and loads that file instead. Update
 * drains the queue whenever the source is idle.
 */
using Mibeza.Utility;
using I2.Loc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Mibeza.Voice;
using static Mibeza.Voice.PostSynthesizeRequest;
using Mibeza;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.UI;
using TMPro;
using Paroxe.PdfRenderer;
using DG.Tweening;
using static UIElement;
using Highsoft.Charts;
using Microsoft.CognitiveServices.Speech;


public class ScreenReaderManager : MonoBehaviour, ICommand
{
    /// <summary>
    /// Holds this component typed as ICommand, so the interface's register and unregister calls can
    /// be made on it.
    /// </summary>
    private ICommand commandReceiver;
    private UINavigator uiNavigator;

    private AudioSource audioSource;

    /// <summary>
    /// Pending clips in play order. AddClipToQueue fills it, and PlayNextClip empties it.
    /// </summary>
    private Queue<AudioClip> audioQueue;

    /// <summary>
    /// Prefix of localisation keys for screen-reader phrases, such as "screen_reader/value".
    /// </summary>
    public const string SCREEN_READER_ILOC_ID = "screen_reader";

    private const string apiKey = "YOUR_API_KEY";
    /// <summary>
    /// Base of the synthesize URL that GetSynthesisAsync builds.
    /// </summary>
    private const string endpoint = "https://texttospeech.googleapis.com";

    /// <summary>
    /// Slashes in the clip ID become dashes to form the file name. For example, ID
    /// "screen_reader/next" with bank fileName "app" and locale "fr" loads
    /// persistentDataPath/ScreenReader/app/fr/screen_reader-next.wav. If that load fails, the ID is
    /// used as a localisation key, and its translation is synthesised under the dashed name.
    /// </summary>
    public async Task RequestAudioClipPlay(ScreenReaderBank screenReaderBank, string clipID, string locale, bool clearQueue = false)
    {
        if (clearQueue)
            ClearQueue();

        string clipToPlay = clipID.Replace("/", "-");

        if (!await LoadAudioClipFromFileAsync(Application.persistentDataPath + "/ScreenReader/" + screenReaderBank.fileName + "/" + locale + "/" + clipToPlay + ".wav"))
        {
            string text = I2.Loc.LocalizationManager.GetTranslation(clipID);
            await RequestAudioClipGenerateAndPlay(screenReaderBank, clipToPlay, text, locale, clearQueue);
        }
    }

    /// <summary>
    /// The generated clip ID becomes the WAV file name directly under ScreenReader, so reusing an
    /// ID overwrites the earlier file.
    /// </summary>
    public async Task RequestAudioClipGenerateAndPlay(ScreenReaderBank screenReaderBank, string generatedClipID, string text, string locale, bool clearQueue = false)
    {
        if (clearQueue)
            ClearQueue();

        await GenerateAndPlayAudioClipForText(text, generatedClipID);
    }

    /// <summary>
    /// Stops the current clip and drops pending ones, so a new read replaces the previous one
    /// instead of queuing behind it.
    /// </summary>
    public void ClearQueue()
    {
        if (audioSource && audioSource.isPlaying)
        {
            audioSource.Stop();
        }
        // Start must have run first, because audioQueue is created there.
        audioQueue.Clear();
    }

    private void Awake()
    {
        commandReceiver = this;
        commandReceiver.RegisterCommandReceiver();

        // Takes the first active UINavigator found in the scene. ReadText dereferences it without
        // a null check.
        uiNavigator = FindObjectOfType<UINavigator>();
    }

    private void Start()
    {
        audioSource = GetComponent<AudioSource>();
        audioQueue = new Queue<AudioClip>();

        PlayNextClip();
    }

    private void Update()
    {
        // Polling every frame starts the next clip as soon as the previous one ends, which gives
        // sequential playback without completion callbacks.
        if (audioSource && !audioSource.isPlaying && audioQueue.Count > 0)
        {
            PlayNextClip();
        }
    }

    private void PlayNextClip()
    {
        if (audioQueue.Count > 0 && audioSource)
        {
            AudioClip clipToPlay = audioQueue.Dequeue();
            audioSource.clip = clipToPlay;
            audioSource.Play();
        }
    }

    private void AddClipToQueue(AudioClip clip)
    {
        // A clip object that is already waiting is not queued a second time.
        if (!audioQueue.Contains(clip))
        {
            audioQueue.Enqueue(clip);
        }
    }

    private void OnDestroy()
    {
        commandReceiver.UnregisterCommandReceiver();
    }

    /// <summary>
    /// Chooses what to say from the focused element's type. Most branches first try a bank clip ID,
    /// then synthesise the raw text if none matches.
    /// </summary>
    private void ReadText()
    {

        ClearQueue();

        string text = "";
        ScreenReaderBank bank = null;

        if (uiNavigator.CurrentElement)
        {
            UIElementType type = uiNavigator.CurrentElement.type;
            switch (type)
            {
                case UIElementType.NotSpecified:
                    {
                        text = "";
                        break;
                    }
                case UIElementType.Button:
                    {
                        TextMeshProUGUI[] textComponents = uiNavigator.CurrentElement.GetComponentsInChildren<TextMeshProUGUI>();

                        // Get MorphableCharacterButtons texts which use TextMeshProUGUI[]
                        if (textComponents != null && textComponents.Length > 0)
                        {
                            // Each child text is looked up and requested without awaiting. Their
                            // clips therefore join the queue in whatever order the loads finish.
                            foreach (TextMeshProUGUI component in textComponents)
                            {
                                text = "";
                                ScreenReaderHelpers.FindAudioClipIDByText(component.text, out text, out bank);
                                {
                                    if (!string.IsNullOrEmpty(text))
                                    {
                                        RequestAudioClipPlay(bank, text, LocalizationManager.CurrentLanguageCode);
                                    }
                                    else
                                    {
                                        // Each unmatched child gets its own file name from its
                                        // instance ID, so parallel syntheses do not write to the
                                        // same file.
                                        GenerateAndPlayAudioClipForText(component.text, "runtimeGenerated" + component.GetInstanceID());
                                    }
                                }
                            }
                            // Returns as soon as the children are requested. Only the voiceTrigger
                            // path reaches the break below.
                            return;
                        }
                        else
                        {
                            // With no text children, the button's voiceTrigger is read as a key
                            // under screen_reader and played from the app bank.
                            text = "screen_reader/" + uiNavigator.CurrentElement.GetComponent<BSButton>().voiceTrigger;
                            bank = Mibeza.Audio.AudioController.Instance.appScreenReaderBank;
                            {
                                if (!string.IsNullOrEmpty(text))
                                {
                                    RequestAudioClipPlay(bank, text, LocalizationManager.CurrentLanguageCode, true);
                                }
                                else
                                {
                                    TextMeshProUGUI textComponent = uiNavigator.CurrentElement.GetComponentInChildren<TextMeshProUGUI>();
                                    GenerateAndPlayAudioClipForText(textComponent.text);
                                }
                            }
                        }

                        break;
                    }
                case UIElementType.Toggle:
                    {
                        string value = "";
                        if (uiNavigator.CurrentElement.GetComponent<Toggle>().isOn)
                        {
                            value = "on";
                        }
                        else
                        {
                            value = "off";
                        }

                        // "on" and "off" are looked up as literal text. A bank entry must hold
                        // exactly that text, or one similar enough, in the current locale before a
                        // prerecorded clip is used.
                        ScreenReaderHelpers.FindAudioClipIDByText(value, out text, out bank);
                        if (!string.IsNullOrEmpty(text))
                        {
                            RequestAudioClipPlay(bank, text, LocalizationManager.CurrentLanguageCode, true);
                        }
                        else
                        {
                            GenerateAndPlayAudioClipForText(value);
                        }

                        break;
                    }

                case UIElementType.Text:
                    {
                        TextMeshProUGUI textComponent = uiNavigator.CurrentElement.GetComponent<TextMeshProUGUI>();
                        // Rich-text tags are stripped during the lookup. On the synthesis
                        // fallback, GenerateAndPlayAudioClipForText strips them again.
                        ScreenReaderHelpers.FindAudioClipIDByText(textComponent.text, out text, out bank);
                        if (!string.IsNullOrEmpty(text))
                        {
                            RequestAudioClipPlay(bank, text, LocalizationManager.CurrentLanguageCode, true);
                        }
                        else
                            GenerateAndPlayAudioClipForText(textComponent.text);

                        break;
                    }

                default:
                    {
                        break;
                    }

                case UIElementType.ClickToContinue:
                    {
                        //Must refer to the app's bank since the scenario's bank is last queued.
                        bank = Mibeza.Audio.AudioController.Instance.appScreenReaderBank;
                        text = "announcements/selected/clickToContinue";
                        // If the file is missing from the bank, RequestAudioClipPlay synthesises
                        // the key's translation instead.
                        RequestAudioClipPlay(bank, text, LocalizationManager.CurrentLanguageCode, true);

                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Strips rich-text tags, then synthesises the text with a fixed voice chosen from the current
    /// language code. Only en, en-US, fr and de are handled, and any other code writes and queues
    /// nothing. Calls that omit clipID share the single file runtimeGenerated.wav.
    /// </summary>
    private async Task GenerateAndPlayAudioClipForText(string textFromIloc, string clipID = "runtimeGenerated")
    {
        textFromIloc = Regex.Replace(textFromIloc, "<.*?>", string.Empty);
        string locale = LocalizationManager.CurrentLanguageCode;
        // Unlike bank clips, the path has no bank or locale folder.
        string path = Application.persistentDataPath + "/ScreenReader/" + clipID + ".wav";

        if (locale == "en")
        {
            await GetSynthesisAsync(
                textFromIloc,
                "en-GB",
                "en-GB-Neural2-A",
                path);
            await LoadAudioClipFromFileAsync(path);
        }
        if (locale == "en-US")
        {
            await GetSynthesisAsync(
                textFromIloc,
                "en-US",
                "en-US-Neural2-A",
                path);
            await LoadAudioClipFromFileAsync(path);
        }
        if (locale == "fr")
        {
            await GetSynthesisAsync(
                textFromIloc,
                "fr-FR",
                "fr-FR-Neural2-A",
                path);
            await LoadAudioClipFromFileAsync(path);
        }
        if (locale == "de")
        {
            await GetSynthesisAsync(
                textFromIloc,
                "de-DE",
                "de-DE-Neural2-A",
                path);
            await LoadAudioClipFromFileAsync(path);
        }
    }

    /// <summary>
    /// Builds a synthesize request (LINEAR16 at 16000 Hz, pitch 0, rate 1.0, gain 0 dB) and posts
    /// it as JSON. It then polls until the request is done, decodes the base64 audioContent, and
    /// writes the bytes to outputPath. The ssml flag switches the input between SSML markup and
    /// plain text.
    /// </summary>
    private static async Task GetSynthesisAsync(string content, string languageCode, string voiceName, string outputPath, bool ssml = false)
    {
        SsmlVoiceGender genderValue = SsmlVoiceGender.SSML_VOICE_GENDER_UNSPECIFIED;

        SynthesisInput input = null;

        if (ssml)
        {
            input = new SynthesisInputSSML() { ssml = content };
        }
        else
        {
            input = new SynthesisInputText() { text = content };
        }

        PostSynthesizeRequest data = new PostSynthesizeRequest()
        {
            audioConfig = new AudioConfig()
            {
                audioEncoding = AudioEncoding.LINEAR16,
                pitch = 0.0,
                sampleRateHertz = 16000.0,
                speakingRate = 1.0,
                volumeGainDb = 0.0
            },
            input = input,
            voice = new VoiceSelectionParams()
            {
                languageCode = languageCode,
                name = voiceName,
                ssmlGender = genderValue
            }
        };

            // Create a UnityWebRequest object and set its method to POST
        string url = endpoint + "/v1/text:synthesize?key=" + apiKey;
        string json = JsonConvert.SerializeObject(data);
        var request = new UnityWebRequest(url, "POST");

        // Attach the request payload and headers to the request
        byte[] payload = Encoding.UTF8.GetBytes(json);
        request.uploadHandler = new UploadHandlerRaw(payload);
        request.downloadHandler = new DownloadHandlerBuffer();
        request.SetRequestHeader("Content-Type", "application/json");

        // Send the request and wait for a response
        request.SendWebRequest();

        // Wait until the request is done
        while (!request.isDone)
        {
            // Checks every 100 ms instead of every frame.
            await Task.Delay(100); // Delay a little as not to overload the engine
        }

        if (request.result != UnityWebRequest.Result.Success)
        {
            Debug.Log("Error creating audio for: " + outputPath + "Error: " + request.error);
        }

        var tts = JsonConvert.DeserializeObject<PostSynthesizeResponse>(request.downloadHandler.text);

        var audioResultBytes = Convert.FromBase64String(tts.audioContent);

        // The bytes are written unchanged. LoadAudioClipFromFileAsync then reads them as WAV.
        File.WriteAllBytes(outputPath, audioResultBytes);
    }

    private async Task<bool> LoadAudioClipFromFileAsync(string filePath)
    {
        if (audioSource == null)
        {
            // This can run before Start has assigned the source.
            audioSource = GetComponent<AudioSource>();
        }

        // Convert the file path to a URI
        string fileUri = "file://" + filePath;

        // Create a UnityWebRequest to load the audio file asynchronously
        using (var www = UnityWebRequestMultimedia.GetAudioClip(fileUri, AudioType.WAV))
        {
            // Send the request and wait for a response
            var operation = www.SendWebRequest();

            while (!operation.isDone)
            {
                // Resumes on a later continuation until the load completes.
                await Task.Yield(); // Yield to allow other work to be done while waiting for the response
            }

            // Check for errors
            if (www.result == UnityWebRequest.Result.ConnectionError || www.result == UnityWebRequest.Result.ProtocolError)
            {
                Debug.LogError("Failed to load audio clip from file: " + filePath + ". Error: " + www.error);
                return false;
            }
            else
            {
                // Get the downloaded audio clip from the UnityWebRequest
                AudioClip clip = DownloadHandlerAudioClip.GetContent(www);

                if (clip != null)
                {
                    // Add the audio clip to the queue
                    AddClipToQueue(clip);
                    return true;
                }
                else
                {
                    Debug.LogError("Failed to extract audio clip from UnityWebRequest: " + filePath);
                    return false;
                }
            }
        }
    }

    /// <summary>
    /// Both commands depend on the "screenReader" config flag, which defaults to false. Any other
    /// command is ignored.
    /// </summary>
    public void Invoke(Command command)
    {
        switch (command)
        {
            case Command.Cancel:
            {
                if (ConfigManager.GetBool("screenReader", false))
                {
                    ClearQueue();
                }
                break;
            }

            case Command.ReadText:
            {
                if (ConfigManager.GetBool("screenReader", false))
                {
                    ReadText();
                }
                break;
            }
        }
    }
}
