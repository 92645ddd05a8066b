// Stand-in for TextMeshPro's text components (TMPro plug-in stand-in): text and settings kept as values, textInfo counted from the text; no glyphs are laid out.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public struct TMP_LinkInfo
    {
        internal string id;

        public string GetLinkID()
        {
            return id;
        }
    }

    public class TMP_TextInfo
    {
        public int characterCount;
        public int lineCount;
        public TMP_LinkInfo[] linkInfo = new TMP_LinkInfo[0];
    }

    public class TMP_Text : MaskableGraphic
    {
        private string content = "";

        public virtual string text
        {
            get { return content; }
            set { content = value ?? ""; }
        }

        public float fontSize { get; set; } = 36;
        public bool enableAutoSizing { get; set; }
        public TMP_TextInfo textInfo { get; } = new TMP_TextInfo();

        public void SetText(string sourceText)
        {
            text = sourceText;
        }

        // Counts characters and lines of the plain text (rich-text tags left out).
        public void ForceMeshUpdate(bool ignoreActiveState = false, bool forceTextReparsing = false)
        {
            string plain = System.Text.RegularExpressions.Regex.Replace(content, "<[^>]*>", "");
            textInfo.characterCount = plain.Length;
            textInfo.lineCount = plain.Length == 0 ? 0 : plain.Split('\n').Length;
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TextMeshPro : TMP_Text
    {
    }

    public static class TMP_TextUtilities
    {
        public static int FindIntersectingLink(TMP_Text text, Vector3 position, Camera camera)
        {
            return -1;
        }
    }
}
