// Stand-in for I2 Localization's LanguageSourceAsset: the asset that holds a LanguageSourceData.
using UnityEngine;

namespace I2.Loc
{
    public class LanguageSourceAsset : ScriptableObject
    {
        public LanguageSourceData mSource = new LanguageSourceData();
    }
}
