/*
 * Asset list of slide documents with per-language PDF variants, searched by id and by the app's
 * current language code.
 */
using System;
using System.Linq;
using UnityEngine;
using Paroxe.PdfRenderer;

namespace Mibeza
{

	[Serializable]
   public class SlideDocumentPerLanguage
   {
      public string languageCode;
      public PDFAsset pdfAsset;
   }

   [CreateAssetMenu(fileName = "New Display Asset", menuName = "Mibeza/Display Assets")]
   public class DisplayAssets : ScriptableObject
	{
		public SlideDocument[] slideDocuments;

		public SlideDocument Get(string id)
		{
			return slideDocuments.FirstOrDefault(x => x.id == id);
		}
		public PDFAsset GetPdfAssetForCurrentLanguage(string id)
		{
         foreach (SlideDocument  slideDocument in slideDocuments)
         {
            if(id == slideDocument.id)
            {
               foreach(SlideDocumentPerLanguage a in slideDocument.pdfDocuments)
               {
                  // Substring test: the first variant whose code contains the current language
                  // code wins; with no match the scan moves on to later documents sharing the id,
                  // then returns null.
                  if (a.languageCode.Contains(AppSettings.CurrentLanguageCode))
                  {
                     return a.pdfAsset;
                  }
               }
            }
         }
         return null;
      }
	}
}
