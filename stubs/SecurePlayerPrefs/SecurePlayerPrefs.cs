// Stand-in for the SecurePlayerPrefs plug-in: strings kept in PlayerPrefs, AES-encrypted with a key derived from the password and salt.
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

/// <summary>
/// Values are stored in PlayerPrefs under "SecurePlayerPrefs." + key as base64 of IV + AES-CBC
/// cipher text, with the key from PBKDF2 (SHA-256) of the password and salt passed to Initialize.
/// The secure keys are listed under "SecurePlayerPrefs.keys" so DeleteAll clears only them.
/// </summary>
public static class SecurePlayerPrefs
{
    private const string Prefix = "SecurePlayerPrefs.";
    private const string KeysKey = Prefix + "keys";
    private static byte[] sKey = DeriveKey("", "");

    public static void Initialize(string password, string salt)
    {
        sKey = DeriveKey(password, salt);
    }

    private static byte[] DeriveKey(string password, string salt)
    {
        byte[] saltBytes = SHA256.HashData(Encoding.UTF8.GetBytes(salt ?? ""));
        return Rfc2898DeriveBytes.Pbkdf2(password ?? "", saltBytes, 1000, HashAlgorithmName.SHA256, 32);
    }

    public static void SetString(string key, string value)
    {
        using Aes aes = Aes.Create();
        aes.Key = sKey;
        byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(value ?? ""), aes.IV);
        byte[] data = new byte[aes.IV.Length + cipher.Length];
        aes.IV.CopyTo(data, 0);
        cipher.CopyTo(data, aes.IV.Length);
        PlayerPrefs.SetString(Prefix + key, Convert.ToBase64String(data));
        List<string> keys = Keys();
        if (!keys.Contains(key))
        {
            keys.Add(key);
            PlayerPrefs.SetString(KeysKey, string.Join("\n", keys));
        }
    }

    /// <summary>
    /// defaultValue when the key is missing or was stored under another password or salt.
    /// </summary>
    public static string GetString(string key, string defaultValue = "")
    {
        if (!PlayerPrefs.HasKey(Prefix + key))
        {
            return defaultValue;
        }
        try
        {
            byte[] data = Convert.FromBase64String(PlayerPrefs.GetString(Prefix + key));
            using Aes aes = Aes.Create();
            aes.Key = sKey;
            return Encoding.UTF8.GetString(aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)));
        }
        catch (CryptographicException)
        {
            return defaultValue;
        }
    }

    public static void DeleteKey(string key)
    {
        PlayerPrefs.DeleteKey(Prefix + key);
        List<string> keys = Keys();
        if (keys.Remove(key))
        {
            PlayerPrefs.SetString(KeysKey, string.Join("\n", keys));
        }
    }

    public static void DeleteAll()
    {
        foreach (string key in Keys())
        {
            PlayerPrefs.DeleteKey(Prefix + key);
        }
        PlayerPrefs.DeleteKey(KeysKey);
    }

    public static void Save()
    {
        PlayerPrefs.Save();
    }

    private static List<string> Keys()
    {
        string keys = PlayerPrefs.GetString(KeysKey, "");
        return keys.Length == 0 ? new List<string>() : new List<string>(keys.Split('\n'));
    }
}
