// Stand-in for Paroxe's PDF Renderer: holds the document bytes, counts its pages and reads their size (the first /MediaBox, else US Letter); renders blank textures.
using System;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Paroxe.PdfRenderer
{
    public class PDFAsset : ScriptableObject
    {
        public byte[] m_FileContent;
    }

    public class PDFDocument : IDisposable
    {
        internal readonly byte[] content;

        public PDFDocument(byte[] content)
        {
            this.content = content ?? new byte[0];
        }

        public PDFRenderer Renderer { get; } = new PDFRenderer();

        // Counts the page objects in the file.
        public int GetPageCount()
        {
            return Regex.Matches(Encoding.Latin1.GetString(content), @"/Type\s*/Page(?![a-zA-Z])").Count;
        }

        public PDFPage GetPage(int index)
        {
            return new PDFPage(this, index);
        }

        public void Dispose()
        {
        }
    }

    public class PDFPage : IDisposable
    {
        readonly PDFDocument document;

        public PDFPage(PDFDocument document, int pageIndex)
        {
            this.document = document;
        }

        // In points (1/72 inch), times the scale.
        public Vector2 GetPageSize(float scale)
        {
            Match box = Regex.Match(Encoding.Latin1.GetString(document.content), @"/MediaBox\s*\[\s*([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s+([-\d.]+)\s*\]");
            if (!box.Success)
            {
                return new Vector2(612f * scale, 792f * scale);
            }
            float Number(int i) => float.Parse(box.Groups[i].Value, System.Globalization.CultureInfo.InvariantCulture);
            return new Vector2((Number(3) - Number(1)) * scale, (Number(4) - Number(2)) * scale);
        }

        public void Dispose()
        {
        }
    }

    public class PDFRenderer
    {
        public Texture2D RenderPageToTexture(PDFPage page, int width, int height)
        {
            return new Texture2D(width, height);
        }
    }
}

namespace Paroxe.PdfRenderer.Internal
{
    // Only imported by the program; nothing from it is called.
    public static class PDFLibrary
    {
    }
}
