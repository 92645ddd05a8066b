/*
 * Uploads a formatted log text to the licensing service with a PUT and reports progress as lines
 * appended to the given panel. Callers yield on the coroutine, which ends only once either
 * callback has run and a final line is written.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using I2.Loc;
using UnityEngine.UI;
using Proyecto26;
using Mibeza;

public class LogUploader : MonoBehaviour
{
    public IEnumerator SubmitLogToMibezaGo(string log, ScrollableTextDisplayUI logText)
    {
        logText.AddText(DebugLogFormatter.FormatLogTMP("Please Wait..", BSLogger.LogClassification.Info));

        // The URL and API key both come from the Licensing service entry; the session token and
        // bundle version go in headers, and the body carries the log with the app version and
        // platform.
        RequestHelper request = new RequestHelper
        {
            Uri = NetworkConnections.URL(NetworkConnections.Service.Licensing, DebugTranscriptUpload.APICALL),

            Headers = new Dictionary<string, string>
            {
                { "apikey", NetworkConnections.ApiKey(NetworkConnections.Service.Licensing) },
                { "sessiontoken", AppSettings.Persistent.deviceSessionToken },
                { "appBundleVersion", BuildInfo.BUNDLE_VERSION },
            },

            Body = new DebugTranscriptUpload
            {
                content = log,
                appVersion = AppSettings.BuildVersion,
                deviceType = AppSettings.Platform.ToString()
            }
        };

        bool complete = false;
        // Both callbacks set complete, so the wait below ends on success or failure.
        RestClient.Put(request).Then(response =>
        {
            complete = true;
            logText.AddText(DebugLogFormatter.FormatLogTMP("Upload complete. Please see the log on the developer tab on Mibeza GO", BSLogger.LogClassification.Info));
        }).Catch(ex =>
        {
            complete = true;
            logText.AddText(DebugLogFormatter.FormatLogTMP("Uploaded Failed. Please contact a member of the development team", BSLogger.LogClassification.Info));
        });

        yield return new WaitUntil(() => complete);
        logText.AddText(DebugLogFormatter.FormatLogTMP("Finished", BSLogger.LogClassification.Info));
    }
}
