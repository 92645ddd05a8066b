using UnityEngine;

/// <summary>
/// A simple struct for loading in the project config JSON file.
/// </summary>
[System.Serializable]
public struct PelnetroConfig
{
    /// <summary>
    /// The field names must match the keys in the config JSON, or those values will not load.
    /// </summary>
    public string pelnetroURL;
    public string activationCode;
    public string APIKey;
}
