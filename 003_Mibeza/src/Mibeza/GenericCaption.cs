using UnityEngine;

#if USE_SHARED_SOURCE
using Mibeza;
#endif

namespace Mibeza
{
    [System.Serializable]
    public class GenericCaption
    {
        public string localisationID;
        public float duration = 2.0f;

        public string GetGenericCaptionText(string ilocID)
        {
            return Localisation.GetText(ilocID);
        }
    }
}
