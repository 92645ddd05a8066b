/*
 * Downloads a zipped screen-reader audio bank, saves the zip under the persistent data folder's
 * ScreenReader directory, and extracts it into a sibling folder named after the bank's fileName.
 * Two entry paths share that layout: coroutines for the app bank and the current scenario's bank,
 * and an async method that wraps the web request in a Task. In both paths the zip file itself acts
 * as the cache marker, so once it exists later calls return without downloading or extracting.
 * ClearScreenReaderCache deletes the whole ScreenReader directory, so the next call downloads
 * again.
 */
using System.Collections;
using System.IO;
using System.IO.Compression;
using UnityEngine;
using UnityEngine.Networking;
using System.Threading.Tasks;
using static Mibeza.AppSettings;


public class ScreenReaderAssetsHandler
{
    public static IEnumerator DownloadScreenReaderAssetsForApp_CR()
    {
        yield return DownloadZip_CR(Mibeza.Audio.AudioController.Instance.appScreenReaderBank);
    }

    public static IEnumerator DownloadScreenReaderAssetsForModule_CR(Scenario scenario)
    {
        // The bank comes from the scenario manager's current scenario.
        yield return DownloadZip_CR(Mibeza.ScenarioManager.Instance.CurrentScenario.screenReaderBank);
    }


    private static IEnumerator DownloadZip_CR(ScreenReaderBank bank)
    {

        // VR builds never download or extract screen-reader assets.
        if (Features.VR)
            yield break;

        if (bank == null)
            yield break;


        string fileName = bank.fileName;
        // Example: a bank whose fileName is "app" is saved as
        // persistentDataPath/ScreenReader/app.zip and extracted to
        // persistentDataPath/ScreenReader/app.
        string savePath = Application.persistentDataPath + "/ScreenReader/" + fileName + ".zip";

        // Check if the cached zip file exists
        if (File.Exists(savePath))
        {
            // Only the zip's presence is checked here. The extracted folder is not looked at.
            yield break;
        }
        else
        {
            using (UnityWebRequest webRequest = UnityWebRequest.Get(bank.DownloadLink))
            {
                // Yielding the async operation suspends the coroutine until the request completes.
                yield return webRequest.SendWebRequest();

                if (webRequest.result == UnityWebRequest.Result.ConnectionError || webRequest.result == UnityWebRequest.Result.ProtocolError)
                {
                    Debug.LogError("Error downloading zip file: " + webRequest.error);
                    // Nothing is written on failure, so the next call tries the download again.
                    yield break;
                }
                else
                {
                    byte[] fileData = webRequest.downloadHandler.data;

                    // Ensure the directory exists before writing the file
                    string directoryPath = Path.GetDirectoryName(savePath);
                    if (!Directory.Exists(directoryPath))
                    {
                        // CreateDirectory also creates any missing parent folders.
                        Directory.CreateDirectory(directoryPath);
                    }

                    File.WriteAllBytes(savePath, fileData);
                }
            }

            // Runs after the using block has disposed the request. Only a fresh download reaches
            // this point.
            ZipFile.ExtractToDirectory(savePath, Application.persistentDataPath + "/ScreenReader/" + bank.fileName);
        }
    }

    /// <summary>
    /// Task-based counterpart to the coroutines, for callers that can await. The bank is passed in
    /// directly.
    /// </summary>
    public static async Task DownloadScreenReaderAssets_Async(ScreenReaderBank bank)
    {
        await DownloadZip_Async(bank);
    }

    private static async Task DownloadZip_Async(ScreenReaderBank bank)
    {
        if (Features.VR)
            return;

        string fileName = bank.fileName;
        string savePath = Application.persistentDataPath + "/ScreenReader/" + fileName + ".zip";

        // Check if the cached zip file exists
        if (File.Exists(savePath))
        {
            return;
        }
        else
        {
            using (UnityWebRequest webRequest = UnityWebRequest.Get(bank.DownloadLink))
            {
                // SendWebRequest_Async turns connection and protocol errors into exceptions. The
                // catch logs them and returns before any file is written or extracted.
                try
                {
                    await SendWebRequest_Async(webRequest);

                    byte[] fileData = webRequest.downloadHandler.data;

                    // Ensure the directory exists before writing the file
                    string directoryPath = Path.GetDirectoryName(savePath);
                    if (!Directory.Exists(directoryPath))
                    {
                        Directory.CreateDirectory(directoryPath);
                    }

                    File.WriteAllBytes(savePath, fileData);
                }
                catch (System.Exception e)
                {
                    Debug.LogError("Error downloading zip file: " + e.Message);
                    return;
                }
            }
        }

        // Extraction errors are logged and swallowed, and the downloaded zip stays in place.
        try
        {
            // Extract the zip file
            ZipFile.ExtractToDirectory(savePath, Application.persistentDataPath + "/ScreenReader/" + bank.fileName);
        }
        catch (System.Exception e)
        {
            Debug.LogError("Error extracting zip file: " + e.Message);
        }

    }

    private static Task SendWebRequest_Async(UnityWebRequest webRequest)
    {
        // Bridges the request's completed event to a Task. Connection and protocol errors fault
        // the task with the request's error text, and any other result completes it with the
        // request.
        TaskCompletionSource<UnityWebRequest> tcs = new TaskCompletionSource<UnityWebRequest>();

        webRequest.SendWebRequest().completed += operation =>
        {
            if (webRequest.result == UnityWebRequest.Result.ConnectionError || webRequest.result == UnityWebRequest.Result.ProtocolError)
            {
                tcs.SetException(new System.Exception(webRequest.error));
            }
            else
            {
                tcs.SetResult(webRequest);
            }
        };

        return tcs.Task;
    }

    public static void ClearScreenReaderCache()
    {
        string cachePath = Application.persistentDataPath + "/ScreenReader";
        if (Directory.Exists(cachePath))
        {
            // The recursive delete removes the zips and extracted banks. It also removes the
            // synthesised WAVs that ScreenReaderManager writes directly under this folder.
            Directory.Delete(cachePath, true);
        }
    }
}
