// The example's host: plays the Unity player's part for Mibeza (build scene 0, the frame loop at real time) and hands a person's input to the program, a line at a time.
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using CommandTerminal;
using Mibeza.Startup;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.UI;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace Mibeza.Example
{
    public static class Host
    {
        static readonly Stopwatch s_Clock = Stopwatch.StartNew();
        static bool s_Quitting;
        static TMP_InputField s_TypedInto;

        // Where the screens and messages go.
        public static TextWriter Out = Console.Out;

        // The share of a frame's time step that it takes of wall-clock time (1: real time).
        public static float Pace = 1f;

        public static bool Quit => s_Quitting;

        // Loads build scene 0 and runs frames until the program waits for the user.
        public static void Start()
        {
            s_Quitting = false;
            Application.quitting += () => s_Quitting = true;
            SceneManager.RegisterBuildScene(0, MainScene.Load);
            SceneManager.LoadScene(0);
            Settle(0f, 30f);
        }

        // Hands one line to the program; when it acted on the program, runs frames until the program waits again and prints the screen.
        public static void Run(string line)
        {
            int space = line.IndexOf(' ');
            string verb = space < 0 ? line : line.Substring(0, space);
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            if (verb != "type")
            {
                s_TypedInto = null;
            }
            float least = 0f;
            bool acted = verb switch
            {
                "click" => rest.Length == 0 ? Press(Actions()?.FindAction("UI/click"), "the input actions have no UI/click") : Clicks(rest),
                "type" => Type(rest),
                "key" => Press(Key(rest), "no key or action '" + rest + "'"),
                "say" => Say(rest, out least),
                "wait" => Wait(rest),
                "screen" => Print(),
                "quit" => Post(() => Application.Quit()),
                _ => Post(() => Command(line))
            };
            if (acted || s_Quitting)
            {
                Settle(least, 10f);
            }
        }

        static void Command(string line)
        {
            Terminal.Shell.RunCommand(line);
            if (Terminal.Shell.IsError)
            {
                Out.WriteLine("terminal: the command '" + line + "' failed (unknown, or wrong arguments)");
            }
        }

        static bool Wait(string seconds)
        {
            if (!float.TryParse(seconds, NumberStyles.Float, CultureInfo.InvariantCulture, out float time))
            {
                Out.WriteLine("wait takes a number of seconds");
                return false;
            }
            float end = Time.unscaledTime + time;
            while (!s_Quitting && Time.unscaledTime < end)
            {
                Frame();
            }
            return Print();
        }

        // A frame of the engine, taking at least its time step of wall-clock time.
        static void Frame()
        {
            TimeSpan begun = s_Clock.Elapsed;
            EngineLoop.Frame();
            TimeSpan left = TimeSpan.FromSeconds(Time.unscaledDeltaTime * Pace) - (s_Clock.Elapsed - begun);
            if (left > TimeSpan.Zero)
            {
                Thread.Sleep(left);
            }
        }

        // Runs the action inside the next frame, as the engine runs input handling; true unless the application quit.
        public static bool Post(System.Action action)
        {
            EngineLoop.Post(action);
            Frame();
            return !s_Quitting;
        }

        // Runs frames until the screen has not changed for a second (after at least `least` seconds), or `most` seconds pass; then prints it.
        static void Settle(float least, float most)
        {
            float start = Time.unscaledTime;
            float changed = start;
            string seen = ScreenText.Text();
            for (int n = 1; !s_Quitting && Time.unscaledTime - start < most; n++)
            {
                Frame();
                if (n % 6 == 0)
                {
                    string now = ScreenText.Text();
                    if (now != seen)
                    {
                        seen = now;
                        changed = Time.unscaledTime;
                    }
                    if (Time.unscaledTime - start >= least && Time.unscaledTime - changed >= 1f)
                    {
                        break;
                    }
                }
            }
            Print();
        }

        // Prints the screen; false, as a look runs nothing more.
        static bool Print()
        {
            Out.Write(s_Quitting ? "== the application quit ==\n" : "== " + Time.unscaledTime.ToString("0.0", CultureInfo.InvariantCulture) + " s ==\n" + ScreenText.Text());
            return false;
        }

        // `label xN` clicks it N times, a frame apart, as quick clicks.
        static bool Clicks(string rest)
        {
            Match repeat = Regex.Match(rest, @"^(.+) x(\d+)$");
            if (!repeat.Success)
            {
                return Click(rest, s => true);
            }
            bool acted = false;
            for (int n = int.Parse(repeat.Groups[2].Value); n > 0; n--)
            {
                acted |= Click(repeat.Groups[1].Value, s => true);
            }
            return acted;
        }

        // A pointer click as the event system makes it: the press selects a selectable, the click goes to its click handlers (a Button's onClick, a Toggle's flip).
        static bool Click(string label, Func<Selectable, bool> kind)
        {
            Selectable target = ScreenText.Find(label, kind, out string problem);
            if (target == null)
            {
                Out.WriteLine(problem);
                return false;
            }
            return Post(() =>
            {
                if (target.navigation.mode != Navigation.Mode.None)
                {
                    target.Select();
                }
                ExecuteEvents.Execute<IPointerClickHandler>(target.gameObject, new PointerEventData(EventSystem.current), (h, d) => h.OnPointerClick((PointerEventData)d));
            });
        }

        // Into the selected or only visible input field (focusing a field selects its text, so the first key replaces it); with none, on the on-screen keyboard's keys.
        static bool Type(string text)
        {
            TMP_InputField[] fields = ScreenText.Items().Select(i => i.Target as TMP_InputField).Where(f => f != null && f.IsInteractable()).ToArray();
            GameObject selected = EventSystem.current == null ? null : EventSystem.current.currentSelectedGameObject;
            TMP_InputField field = fields.FirstOrDefault(f => f.gameObject == selected) ?? (fields.Length == 1 ? fields[0] : null);
            if (fields.Length > 1 && field == null)
            {
                Out.WriteLine("several input fields: click one first");
                return false;
            }
            int typed = 0;
            if (field == null)
            {
                while (typed < text.Length && Click(text[typed] == ' ' ? "space" : text[typed].ToString(), s => s is Button))
                {
                    typed++;
                }
                return typed > 0;
            }
            string start = field == s_TypedInto ? null : "";
            s_TypedInto = field;
            Post(() => field.Select());
            foreach (char c in text)
            {
                string before = typed++ == 0 ? start : null;
                Post(() => field.text = (before ?? field.text) + c);
            }
            return true;
        }

        static InputActionAsset Actions()
        {
            InputSystemUIInputModule module = UnityEngine.Object.FindObjectOfType<InputSystemUIInputModule>();
            return module == null ? null : module.actionsAsset;
        }

        // A keyboard control action (next, cancel, submit, pause, readtext), any action of the asset ("map/action" or a name), or the control action bound to the named key (tab, escape, enter...).
        static InputAction Key(string name)
        {
            InputActionAsset asset = Actions();
            if (asset == null || name.Length == 0)
            {
                return null;
            }
            InputActionMap controls = asset.FindActionMap("keyboardControls");
            return controls?.FindAction(name) ?? asset.FindAction(name)
                ?? controls?.actions.FirstOrDefault(a => a.bindings.Any(b => string.Equals(b.overridePath, "<Keyboard>/" + name, StringComparison.OrdinalIgnoreCase)));
        }

        // Pressed on one frame, let go on the next.
        static bool Press(InputAction action, string problem)
        {
            if (action == null)
            {
                Out.WriteLine(problem);
                return false;
            }
            Post(() => action.Press());
            return Post(() => action.Release());
        }

        // espeak-ng renders the words, which the microphone plays from now; `least` is how long they take to say.
        static bool Say(string words, out float least)
        {
            string wav = Path.Combine(Path.GetTempPath(), "mibeza-example-say-" + Environment.ProcessId + ".wav");
            least = 0f;
            try
            {
                using (Process espeak = Process.Start(new ProcessStartInfo("espeak-ng") { ArgumentList = { "-w", wav, words } }))
                {
                    espeak.WaitForExit();
                    if (espeak.ExitCode != 0)
                    {
                        return false;
                    }
                }
            }
            catch (System.ComponentModel.Win32Exception)
            {
                Out.WriteLine("say needs espeak-ng (Debian package espeak-ng)");
                return false;
            }
            Microphone.Play(wav);
            byte[] bytes = File.ReadAllBytes(wav);
            least = bytes.Length <= 44 ? 0f : (bytes.Length - 44) / (float)BitConverter.ToInt32(bytes, 28);
            return true;
        }
    }
}
