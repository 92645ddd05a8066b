/*
 * Reads settings for each remote service from the combined config layer. The key is the enum
 * member's name plus "/endpoint" or "/apikey", so Service.LMS reads "LMS/endpoint". URL logs the
 * request and joins the endpoint and the function name with a slash.
 */
using System;
using Mibeza;

public static class NetworkConnections
{
    public enum Service
    {
        Licensing,
        LMS,
        SpeechToText,
        TextToSpeechAuth,
        TextToSpeechHost,
        Global,
        TTS_Azure
    }

    public static string EndPoint(Service service)
    {
        return ConfigManager.Get(Enum.GetName(typeof(Service), service) + "/endpoint", null, ConfigManager.Layer.Combined);
    }

    public static string URL(Service service, string function)
    {
        string endpoint = ConfigManager.Get(Enum.GetName(typeof(Service), service) + "/endpoint", null, ConfigManager.Layer.Combined);
        BSLogger.Log("URL call " + endpoint + "/" + function + " ", BSLogger.LogClassification.Network);
        // If the endpoint is null, string concatenation treats it as empty, so the result is just
        // "/" followed by the function name.
        return endpoint + "/" + function;
    }

    public static string ApiKey(Service service)
    {
        return ConfigManager.Get(Enum.GetName(typeof(Service), service) + "/apikey", null, ConfigManager.Layer.Combined);
    }
}
