/*
 * Serializable pair mapping a languageCode to an azureLanguageCode, editable in Unity.
 */
using System;

[Serializable]
public class LanguageModelMap
{
    public string languageCode;
    public string azureLanguageCode;
}
