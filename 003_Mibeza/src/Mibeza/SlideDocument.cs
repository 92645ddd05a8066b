/*
 * Holds a slide deck's per-language PDFs; GetPDFAssetForCurrentLocale returns the first whose
 * languageCode contains the current language code, or null.
 */
using System;
using System.Linq;
using Paroxe.PdfRenderer;

namespace Mibeza
{
    [System.Serializable]
    public class SlideDocument
    {
        public string id;
        public bool hasSpeakerNotes = true;
        public SlideDocumentPerLanguage[] pdfDocuments;

        public PDFAsset GetPDFAssetForCurrentLocale()
        {
            return pdfDocuments.FirstOrDefault(x =>
                x.languageCode.Contains(AppSettings.CurrentLanguageCode))?.pdfAsset;
        
        }
    }
}
