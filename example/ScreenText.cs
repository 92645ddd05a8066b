// What a person would see of the program: the current graph and step, then the visible texts, buttons, toggles and fields in hierarchy order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Mibeza.Example
{
    /// <summary>
    /// Turns the live scene into lines of text. Host prints them and matches typed labels against
    /// them.
    /// </summary>
    public static class ScreenText
    {
        /// <summary>
        /// Line is null for a selectable that is not a toggle, button, input field or dropdown.
        /// Text leaves such items out, but Find can still reach them through Target and Label.
        /// </summary>
        public sealed record Item(int Depth, string Line, Selectable Target, string Label);

        // The visible items of every active root, in creation order, each walked depth first.
        public static List<Item> Items()
        {
            // FindObjectsOfType returns only active objects, so inactive roots are skipped. Walk
            // does the same for children through activeSelf.
            List<Item> items = new List<Item>();
            foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>())
            {
                if (go.transform.parent == null)
                {
                    Walk(go, 0, items);
                }
            }
            return items;
        }

        public static string Text()
        {
            // The graph and step line always comes first, even when no item is visible.
            StringBuilder text = new StringBuilder(Step()).Append('\n');
            Item previous = null;
            foreach (Item item in Items().Where(i => i.Line != null))
            {
                // A keyboard's keys (one-character buttons) share a line.
                bool key = item.Line.Length == 3 && item.Line[0] == '[';
                // Two neighbouring one-character buttons at the same depth go on one line. For
                // example "[a]" then "[b]" give "[a] [b]". Dropping the last character removes the
                // newline written after "[a]".
                if (key && previous != null && previous.Depth == item.Depth && previous.Line.Length == 3 && previous.Line[0] == '[')
                {
                    text.Length--;
                    text.Append(' ').Append(item.Line).Append('\n');
                }
                else
                {
                    string indent = new string(' ', 2 * item.Depth);
                    // A label that spans several lines gets the same indent on each of its lines.
                    text.Append(indent).Append(item.Line.Replace("\n", "\n" + indent)).Append('\n');
                }
                previous = item;
            }
            return text.ToString();
        }

        // The interactable selectable whose label is the text (exact case first), else whose object name is; the last on screen wins.
        public static Selectable Find(string label, Func<Selectable, bool> kind, out string problem)
        {
            List<Item> items = Items().Where(i => i.Target != null && kind(i.Target)).ToList();
            // These are tried in order, and a later test runs only when no interactable item
            // passed an earlier one. So an exact-case label beats a case-insensitive one, and both
            // beat a match on the object name.
            Func<Item, bool>[] matches =
            {
                i => i.Label == label,
                i => string.Equals(i.Label, label, StringComparison.OrdinalIgnoreCase),
                i => string.Equals(i.Target.name, label, StringComparison.OrdinalIgnoreCase)
            };
            foreach (Func<Item, bool> match in matches)
            {
                Item found = items.LastOrDefault(i => match(i) && i.Target.IsInteractable());
                if (found != null)
                {
                    problem = null;
                    return found.Target;
                }
            }
            // If something matches by any of the three tests but none of them is interactable, the
            // message says so instead of saying that nothing was found.
            problem = items.Any(i => matches.Any(m => m(i))) ? "'" + label + "' is not interactable" : "nothing to click called '" + label + "'";
            return null;
        }

        static string Step()
        {
            StepSequencer sequencer = UnityEngine.Object.FindObjectOfType<StepSequencer>();
            if (sequencer == null)
            {
                return "graph: -, step: -";
            }
            try
            {
                // If reading the graph or step throws InvalidOperationException, the same dashes
                // are shown as when there is no sequencer.
                return "graph: " + sequencer.currentGraph.name + ", step: " + (sequencer.CurrentStep == null ? "-" : sequencer.CurrentStep.name);
            }
            catch (InvalidOperationException)
            {
                return "graph: -, step: -";
            }
        }

        // A button's own label is not printed again; the rest of its children (a card's texts and buttons) are.
        static void Walk(GameObject go, int depth, List<Item> items, TMP_Text label = null)
        {
            CanvasGroup group = go.GetComponent<CanvasGroup>();
            Canvas canvas = go.GetComponent<Canvas>();
            // An enabled CanvasGroup with zero alpha, or a disabled Canvas, hides the object and
            // its whole subtree.
            if ((group != null && group.enabled && group.alpha <= 0f) || (canvas != null && !canvas.enabled))
            {
                return;
            }
            // Depth counts nesting of CanvasGroups and Canvases, not hierarchy levels. Plain
            // children stay at their parent's depth.
            if (group != null || canvas != null)
            {
                depth++;
            }
            Selectable selectable = go.GetComponent<Selectable>();
            if (selectable != null && selectable.isActiveAndEnabled)
            {
                // The found label goes down to the children, so the walk below skips that text
                // instead of printing it twice.
                label = LabelText(selectable);
                // Where a label is found, its plain text is used. Otherwise the sprite name from
                // Picture is used, and the object name only when that is missing too.
                string labelText = label != null ? Plain(label.text) : Picture(selectable) ?? selectable.name;
                string line = selectable switch
                {
                    Toggle toggle => (toggle.isOn ? "[x] " : "[ ] ") + labelText,
                    Button => "[" + labelText + "]",
                    TMP_InputField field => "<field " + go.name + ": " + field.text + ">",
                    TMP_Dropdown list => "<list " + go.name + ": " + (list.options.Count > 0 ? list.options[list.value].text : "") + ">",
                    _ => null
                };
                // The marker has no space before it, for example "[OK](off)".
                items.Add(new Item(depth, line != null && !selectable.IsInteractable() ? line + "(off)" : line, selectable, labelText));
                // Toggles, fields and dropdowns end the walk here. Buttons go on so that a card's
                // inner texts and buttons appear. Other selectables, with a null line, also go on.
                if (line != null && !(selectable is Button))
                {
                    return;
                }
            }
            foreach (TMP_Text text in go.GetComponents<TMP_Text>())
            {
                // Texts that are disabled, empty after Plain, or that are the selectable's label
                // are skipped.
                if (text.enabled && text != label && Plain(text.text).Length > 0)
                {
                    items.Add(new Item(depth, Plain(text.text), null, null));
                }
            }
            for (int i = 0; i < go.transform.childCount; i++)
            {
                GameObject child = go.transform.GetChild(i).gameObject;
                if (child.activeSelf)
                {
                    Walk(child, depth, items, label);
                }
            }
        }

        static TMP_Text LabelText(Selectable selectable)
        {
            // The search includes the selectable's own object. It returns the first active text
            // that is not empty once its tags are stripped.
            foreach (TMP_Text text in selectable.GetComponentsInChildren<TMP_Text>())
            {
                if (text.isActiveAndEnabled && Plain(text.text).Length > 0)
                {
                    return text;
                }
            }
            return null;
        }

        // A button with no text is labelled by its picture's name, where the picture has one.
        static string Picture(Selectable selectable)
        {
            return selectable.GetComponentsInChildren<Image>().Select(i => i.sprite).FirstOrDefault(s => s != null && !string.IsNullOrEmpty(s.name))?.name;
        }

        static string Plain(string text)
        {
            // "<br>" becomes a newline and every other tag is removed. For example
            // "<b>Go</b><br>now" becomes "Go" and "now" on two lines.
            return Regex.Replace(Regex.Replace(text ?? "", "<br>", "\n"), "<[^>]*>", "").Trim();
        }
    }
}
