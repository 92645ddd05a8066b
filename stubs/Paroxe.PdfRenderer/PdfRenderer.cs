// Stand-in for Paroxe's PDF Renderer: holds the document bytes and counts its pages; renders blank textures.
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
        private readonly byte[] content;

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
        public PDFPage(PDFDocument document, int pageIndex)
        {
        }

        public Vector2 GetPageSize(float scale)
        {
            return Vector2.zero;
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
